// Plain stand-ins for UnityEngine.AnimationCurve and UnityEngine.Keyframe (linear between keys, no tangents).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys;

        public AnimationCurve() => keys = null;
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        /// <summary>A copy of the keys, sorted by time; setting sorts a copy.</summary>
        public Keyframe[] keys
        {
            get => _keys == null ? new Keyframe[0] : (Keyframe[])_keys.Clone();
            set
            {
                _keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
            }
        }

        public int length => _keys == null ? 0 : _keys.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Linear between neighbouring keys; the first or last value outside them; 0 without keys.</summary>
        public float Evaluate(float time)
        {
            _keys ??= new Keyframe[0];
            if (_keys.Length == 0)
                return 0f;
            // Times outside the keys always give the end key's value here, whereas Unity follows
            // the curve's preWrapMode and postWrapMode, which this stub does not have.
            if (time <= _keys[0].time)
                return _keys[0].value;
            for (int i = 1; i < _keys.Length; i++)
            {
                Keyframe a = _keys[i - 1], b = _keys[i];
                if (time <= b.time)
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return _keys[_keys.Length - 1].value;
        }
    }
}
