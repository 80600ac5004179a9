// Plain stand-in for Unity's engine: Animator (parameters, layer weights, last played state; no clips, no root motion).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [System.NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [System.NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        [System.NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [System.NonSerialized] readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public bool applyRootMotion;
        public float speed = 1f;

        public Vector3 deltaPosition => Vector3.zero;

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        public void SetBool(string name, bool value) => bools[name] = value;

        public void SetTrigger(string name) => triggers.Add(name);
        /// <summary>Stand-in only: whether a trigger is set and not reset (no state machine consumes it).</summary>

        /// <summary>Layer 0 weighs 1 and every other layer 0 until set.</summary>
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) =>
            states[layer < 0 ? 0 : layer] = new AnimatorStateInfo(stateName, normalizedTime);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            states.TryGetValue(layerIndex, out var s) ? s : new AnimatorStateInfo("", 0f);
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name ?? "";
            _normalizedTime = normalizedTime;
        }

        public float normalizedTime => _normalizedTime;
        public float length => 1f;
        public float speed => 1f;
        public bool IsName(string name) => name == _name;
        /// <summary>States carry no tags here; a state's tag is taken to be its name.</summary>
        public bool IsTag(string tag) => tag == _name;
    }
}
