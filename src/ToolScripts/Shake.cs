/*
 * Jitters the transform's localPosition around a saved rest position using a coroutine driven by
 * unscaled time, so shaking continues when timeScale is 0. The rest position is saved only when no
 * shake is running, so a restart never saves a displaced position. The one-argument ShakeTrigger
 * runs with infinite time until StopShaking, and UpdateIntensity changes the amplitude during a
 * shake.
 */
using UnityEngine;

namespace ToolScripts
{
    public class Shake : MonoBehaviour
    {
        private Coroutine _activeShakeCoroutine;
        private float _time;
        private float _intensity;
        private Vector3 _defaultPosition;
        private System.Action _onCompleteCallback;

        public bool IsActive => _time > 0;

        public void ShakeTrigger(float time, float intensity, System.Action onCompleteCallback = null)
        {
            _time = time;
            _intensity = intensity;
            _onCompleteCallback = onCompleteCallback;

            if (_activeShakeCoroutine != null)
            {
                StopCoroutine(_activeShakeCoroutine);
                // The rest pose is restored before restarting, so the new shake starts from it.
                transform.localPosition = _defaultPosition;
            }
            else
            {
                _defaultPosition = transform.localPosition;
            }

            _activeShakeCoroutine = StartCoroutine(ShakeTrigger());
        }

        public void ShakeTrigger(float intensity)
        {
            ShakeTrigger(float.PositiveInfinity, intensity);
        }

        public void UpdateIntensity(float intensity)
        {
            _intensity = intensity;
        }

        /// <summary>
        /// Does not invoke the completion callback. StopAllCoroutines also stops any other
        /// coroutine started on this component.
        /// </summary>
        public void StopShaking()
        {
            _time = 0;
            _intensity = 0;
            StopAllCoroutines();
            _activeShakeCoroutine = null;
            transform.localPosition = _defaultPosition;
        }

        /// <summary>
        /// Each step picks a random point at distance _intensity from the rest position and moves
        /// there over one frame's unscaled delta, and that delta is then taken from the remaining
        /// time. An infinite time never runs out. When time runs out, the callback runs before the
        /// position is restored.
        /// </summary>
        private System.Collections.IEnumerator ShakeTrigger()
        {
            while (_time > 0)
            {
                float singleMovementTime = Time.unscaledDeltaTime;

                var currentPosition = transform.localPosition;
                var destPosition = _defaultPosition + UnityEngine.Random.onUnitSphere * _intensity;

                float currentMovementTime = 0f;
                do
                {
                    yield return null;
                    currentMovementTime += Time.unscaledDeltaTime;
                    transform.localPosition =
                        Vector3.Lerp(currentPosition, destPosition, currentMovementTime / singleMovementTime);
                } while (singleMovementTime > currentMovementTime);

                _time -= singleMovementTime;
            }

            _onCompleteCallback?.Invoke();
            transform.localPosition = _defaultPosition;
            _activeShakeCoroutine = null;
        }
    }
}
