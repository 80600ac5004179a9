/*
 * A component that owns a list of AnimationData entries, initialises them in Start and advances
 * them through GameManager's update events. It uses onFixedUpdate when animatePhysics is set and
 * onUpdate otherwise. Each step is the frame delta times speedFactor times
 * GamePlayManager.GlobalSpeedMultiplier. The entries read the shared curve and loopType from here.
 * Callers can register callbacks at normalised times, which fire when an entry's progress passes
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ToolScripts
{
    public class AnimationScript : MonoBehaviour
    {
        [Range(0.1f, 2f)]
        public float speedFactor = 1;

        public List<AnimationData> animations;
        public AnimationCurve animationCurve;
        public LoopType loopType;
        public bool autoStart = true;
        public bool animatePhysics;
        private bool _animationStarted;

        private void Start()
        {
            _animationStarted = false;
            foreach (AnimationData animationData in animations)
            {
                animationData.Init(this, animatePhysics);
            }

            if (autoStart)
                StartAnimation();

            // The subscription is made even without autoStart, but UpdateFunc does nothing until
            // StartAnimation is called.
            if (animatePhysics)
            {
                GameManager.Instance.onFixedUpdate += UpdateFunc;
            }
            else
            {
                GameManager.Instance.onUpdate += UpdateFunc;
            }
        }

        private void OnDestroy()
        {
            // Uses the same flag as Start to choose the event, so animatePhysics must not change
            // after Start.
            if (animatePhysics)
            {
                GameManager.Instance.onFixedUpdate -= UpdateFunc;
            }
            else
            {
                GameManager.Instance.onUpdate -= UpdateFunc;
            }
        }

        private void UpdateFunc()
        {
            if (_animationStarted)
            {
                float deltaTime = (animatePhysics ? Time.fixedDeltaTime : Time.deltaTime) * speedFactor *
                                  GamePlayManager.GlobalSpeedMultiplier;
                for (var i = 0; i < animations.Count; i++)
                {
                    float currentTime = animations[i].UpdateAnimTime(deltaTime);
                    CheckForAnimCallback(currentTime, deltaTime, i);
                }
            }
        }

        public float GetCurrentAnimTime(int animDataIndex) => animations[animDataIndex].GetCurrentAnimTime();

        public void StartAnimation()
        {
            _animationStarted = true;
        }

        public void StopAnimation()
        {
            _animationStarted = false;
        }

        /// <summary>
        /// Stops playback and puts every entry back at its time-0 pose. StartAnimation is needed to
        /// play again.
        /// </summary>
        public void ResetAnimation()
        {
            StopAnimation();
            foreach (AnimationData animationData in animations)
            {
                animationData.ResetAnimation();
            }
        }

        /// <summary>
        /// Gives where the first entry's local X rotation lies between startValue.x and
        /// destValue.x, as a fraction. Angles above 180 are treated as negative. For example, with
        /// start 30, dest -30 and current 0: (30 - 0) / 60 = 0.5.
        /// </summary>
        public float GetSwingPosition()
        {
            if (animations[0] == null)
                return 1;
            float from = animations[0].startValue.x;
            float to = animations[0].destValue.x;
            float distance = from - to;
            float currentRotation = animations[0].transform.localEulerAngles.x;
            if (currentRotation > 180)
            {
                currentRotation -= 360;
            }

            return (from - currentRotation) / distance;
        }

        private readonly Dictionary<float, System.Action<int>> _animationCallback =
            new Dictionary<float, System.Action<int>>();

        /// <summary>
        /// Fires every callback whose key lies in (currentTime - delta, currentTime], with the
        /// lower end clamped at 0. For example, delta 0.1 at 0.5 checks keys in (0.4, 0.5]. A key
        /// of exactly 0 never fires, because the lower bound is exclusive.
        /// </summary>
        private void CheckForAnimCallback(float currentTime, float timeDelta, int animIndex)
        {
            float lastTime = Mathf.Clamp(currentTime - timeDelta, 0, 1);
            foreach (float callbackTime in _animationCallback.Keys)
            {
                if (callbackTime > lastTime && callbackTime <= currentTime)
                {
                    _animationCallback[callbackTime](animIndex);
                }
            }
        }

        /// <summary>
        /// Callbacks registered at the same time are combined into one delegate. Keys must match
        /// exactly as floats.
        /// </summary>
        public void OnAnimationStep(float time, System.Action<int> callback)
        {
            if (_animationCallback.ContainsKey(time))
            {
                _animationCallback[time] += callback;
            }
            else
            {
                _animationCallback.Add(time, callback);
            }
        }
    }
}
