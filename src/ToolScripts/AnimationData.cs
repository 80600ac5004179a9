/*
 * Animates one property of a Transform (position, rotation or scale) between startValue and
 * destValue, advanced by its owning AnimationScript. Init must run first. UpdateAnimTime then runs
 * a state machine: Started waits delayOnStart, Running moves _animTime between 0 and 1 toward
 * destAnimTime, and Finished holds the end pose for delayOnFinish. Each call evaluates the owner's
 * curve at the current time, interpolates between the two values and writes the result through
 * Position, Rotation or Scale. The owner's loopType decides what FinishAnimation does at each end.
 */
using System;
using UnityEngine;

namespace ToolScripts
{
    [Serializable]
    public class AnimationConstraints
    {
        public bool doNotAnimateX;
        public bool doNotAnimateY;
        public bool doNotAnimateZ;
    }

    [Serializable]
    public class AnimationData
    {
        private AnimationScript _baseScript;
        public Transform transform;
        private AnimState _animState;
        public AnimationType animationType;
        public Vector3 startValue;
        public Vector3 destValue;
        public Vector3 currentValue;
        /// <summary>
        /// This span is captured in Init before any delta shift, and incremental runs use it to
        /// rebuild destValue.
        /// </summary>
        private Vector3 _animDistance;
        public AnimationConstraints constraints;
        public bool localSpace = true;
        public System.Action onAnimationStarted;
        public System.Action onAnimationFinished;

        public Vector3 Position
        {
            get
            {
                if (!localSpace)
                    return transform.position;
                return transform.localPosition;
            }
            set
            {
                if (_rigidbody)
                {
                    if (localSpace)
                    {
                        // Turns the local-space change into a world-space move for MovePosition.
                        // The change is scaled per axis by the parent's scale (lossy divided by
                        // local), then rotated by the parent's rotation (world rotation times the
                        // inverse of local rotation). For example, with a parent scale of 2 and no
                        // rotation, a local change of (1,0,0) moves the body by (2,0,0).
                        Vector3 localPosition = value - transform.localPosition;
                        float x = localPosition.x * (transform.lossyScale.x / transform.localScale.x);
                        float y = localPosition.y * (transform.lossyScale.y / transform.localScale.y);
                        float z = localPosition.z * (transform.lossyScale.z / transform.localScale.z);
                        var newPosition = new Vector3(x, y, z);
                        newPosition = transform.rotation * Quaternion.Inverse(transform.localRotation) * newPosition;
                        var position = transform.position + newPosition;
                        _rigidbody.MovePosition(position);
                    }
                    else
                    {
                        _rigidbody.MovePosition(value);
                    }
                }
                else
                {
                    if (localSpace)
                        transform.localPosition = value;
                    else
                        transform.position = value;
                }
            }
        }

        public Vector3 Rotation
        {
            get
            {
                if (!localSpace)
                    return transform.eulerAngles;

                return transform.localEulerAngles;
            }
            set
            {
                if (_rigidbody)
                {
                    // Applies the requested change, measured in the chosen space, on top of the
                    // world Euler angles, because MoveRotation works in world space.
                    Vector3 rotationDifference = value - Rotation;
                    Vector3 rotation = transform.eulerAngles + rotationDifference;
                    _rigidbody.MoveRotation(Quaternion.Euler(rotation));
                }
                else
                {
                    if (localSpace)
                        transform.localEulerAngles = value;
                    else
                        transform.eulerAngles = value;
                }
            }
        }

        public Vector3 Scale
        {
            get
            {
                if (!localSpace)
                    return transform.lossyScale;
                return transform.localScale;
            }
            set
            {
                if (localSpace)
                {
                    transform.localScale = value;
                }
                else
                {
                    // Solves for the local scale that gives the requested world scale on each
                    // axis. For example, local 1, lossy 2 and target 4 give local 2.
                    Vector3 globalScale = transform.lossyScale;
                    Vector3 localScale = transform.localScale;
                    localScale = new Vector3(localScale.x * value.x / globalScale.x, localScale.y * value.y / globalScale.y,
                        localScale.z * value.z / globalScale.z);
                    transform.localScale = localScale;
                }

                // Wakes the body so physics notices the scale change it was not told about through
                // a move call.
                if (_rigidbody)
                    _rigidbody.WakeUp();
            }
        }

        public int destAnimTime;
        private float _animTime;
        public float timeOffset;
        public bool incremental;
        public bool useDestValueAsDelta;
        public float delayOnStart;
        public float delayOnFinish;
        private float _currentDelayTime;
        /// <summary>
        /// The sign gives the direction: positive while heading toward 1, and negative on a
        /// ping-pong return leg, where destAnimTime is 0.
        /// </summary>
        public float GetCurrentAnimTime() => _animTime * (destAnimTime != 0 ? 1 : -1);
        private Rigidbody _rigidbody;

        public void Init(AnimationScript baseScript, bool animatePhysics)
        {
            _baseScript = baseScript;
            // destAnimTime = 1 below makes each entry start by running forward. timeOffset lets it
            // begin partway through, and values above 1 clamp on the first Running step.
            _animDistance = destValue - startValue;

            if (animatePhysics)
            {
                // A kinematic body without gravity follows only MovePosition and MoveRotation, so
                // physics does not push it away from the animated path.
                _rigidbody = transform.gameObject.GetComponent<Rigidbody>();
                if (!_rigidbody)
                    _rigidbody = transform.gameObject.AddComponent<Rigidbody>();

                _rigidbody.useGravity = false;
                _rigidbody.isKinematic = true;
            }

            Vector3 currentValue = animationType == AnimationType.Move ? Position :
                animationType == AnimationType.Rotate ? Rotation : Scale;

            // Makes both ends relative to the current value. For example, a current value of
            // (0,1,0) with start 0 and dest (0,2,0) animates from (0,1,0) to (0,3,0).
            if (useDestValueAsDelta)
            {
                startValue += currentValue;
                destValue += currentValue;
            }

            destAnimTime = 1;
            _animTime = timeOffset;
        }

        private Vector3 Evaluate(float animStep)
        {
            // LerpUnclamped lets curve values outside 0 to 1 overshoot past either end.
            return Vector3.LerpUnclamped(startValue, destValue, animStep);
        }

        private void UpdateAnimation(float currentStep)
        {
            currentValue = Evaluate(currentStep);
            switch (animationType)
            {
                case AnimationType.Move:
                    Position = currentValue;
                    break;
                case AnimationType.Rotate:
                    Rotation = currentValue;
                    break;
                default:
                    Scale = currentValue;
                    break;
            }
        }

        /// <summary>
        /// Returns the progress from 0 to 1, but returns 0 during either delay no matter where the
        /// animation stands. The pose is written on every call, including delay frames.
        /// </summary>
        public float UpdateAnimTime(float timeDelta)
        {
            switch (_animState)
            {
                case AnimState.Started:
                    if (_currentDelayTime < delayOnStart)
                    {
                        _currentDelayTime += timeDelta;
                        UpdateAnimation(_baseScript.animationCurve.Evaluate(0));
                        return 0;
                    }

                    // Time does not advance on the frame the delay ends. The break only writes the
                    // pose at the current _animTime.
                    onAnimationStarted?.Invoke();
                    _currentDelayTime = 0;
                    _animState = AnimState.Running;
                    break;
                case AnimState.Finished:
                    // Holds the end pose for delayOnFinish (for good with Once), then runs back to 0
                    // (ping-pong) or starts the next run.
                    if (_currentDelayTime < delayOnFinish || _baseScript.loopType == LoopType.Once)
                    {
                        _currentDelayTime += timeDelta;
                        UpdateAnimation(_baseScript.animationCurve.Evaluate(1));
                        return 0;
                    }

                    _currentDelayTime = 0;
                    // A forward loop restarts from 0. With incremental set, the next run starts
                    // where the last one ended, with each axis wrapped by % 360, and covers the
                    // same distance again. For example, 0→90 becomes 90→180, and after 270→360 the
                    // next run is 0→90.
                    if (destAnimTime != 0)
                    {
                        _animTime = 0;
                        if (incremental)
                        {
                            startValue = new Vector3(destValue.x % 360, destValue.y % 360, destValue.z % 360);
                            destValue = startValue + _animDistance;
                        }
                    }
                    // A ping-pong return leg, where destAnimTime is 0, skips the start delay and
                    // runs straight back toward 0.
                    _animState = destAnimTime != 0 ? AnimState.Started : AnimState.Running;
                    break;
                default:
                    // Clamping makes _animTime land exactly on 0 or 1, so the epsilon check finds
                    // the end reliably.
                    _animTime += timeDelta * (destAnimTime != 0 ? 1 : -1);
                    _animTime = Mathf.Clamp(_animTime, 0, 1);
                    if (Mathf.Abs(_animTime - destAnimTime) < Mathf.Epsilon)
                    {
                        FinishAnimation();
                    }

                    break;
            }

            UpdateAnimation(_baseScript.animationCurve.Evaluate(_animTime));
            return _animTime;
        }

        /// <summary>
        /// Puts the entry back at time 0, waiting for its start delay. destAnimTime and any
        /// incremental start and dest values are kept as they are.
        /// </summary>
        public void ResetAnimation()
        {
            _animTime = 0;
            _currentDelayTime = 0;
            _animState = AnimState.Started;
            UpdateAnimation(_baseScript.animationCurve.Evaluate(_animTime));
        }

        private void FinishAnimation()
        {
            // Runs at every end that is reached, so a ping-pong raises this at both 1 and 0.
            onAnimationFinished?.Invoke();

            if (_baseScript.loopType == LoopType.PingPong)
            {
                // Reverses direction. Reaching 1 goes to Finished to hold the end pose before
                // returning, and reaching 0 goes to Started to wait the start delay before the
                // next forward run.
                destAnimTime = destAnimTime != 0 ? 0 : 1;
                _animState = destAnimTime != 1 ? AnimState.Finished : AnimState.Started;
            }
            else
            {
                // Once and Loop hold the pose just reached; a loop starts its next run after the
                // end delay.
                _animState = AnimState.Finished;
            }
        }

        private enum AnimState
        {
            Started,
            Running,
            Finished
        }
    }
}
