/*
 * Runs the ground-run animation: StartAnim restarts ChangeAnim along with a timer that sets
 * isReady after startDuration, and EndAnim clears isReady, cancels only that timer and optionally
 * calls Stop. Callers can read isReady to know the start blend has finished.
 */
using System.Collections;
using UnityEngine;

namespace Anims
{
    /// <summary>
    /// Ground run: fades its layer in and is ready after startDuration.
    /// </summary>
    public class RunAnim : AnimationBase
    {
        /// <summary>
        /// Kept so EndAnim can cancel the readiness timer without stopping ChangeAnim.
        /// </summary>
        private Coroutine _waitStart;

        public override void StartAnim()
        {
            isReady = false;
            // Cancels the previous ChangeAnim and timer, so repeated starts never let an old timer
            // set isReady early. Example: starts at t=0 and t=0.05 with startDuration 0.1 make it
            // ready at 0.15, not at 0.1.
            StopAllCoroutines();
            StartCoroutine(ChangeAnim());
            _waitStart = StartCoroutine(WaitStart());
        }

        private IEnumerator WaitStart()
        {
            yield return new WaitForSeconds(startDuration);
            isReady = true;
        }

        public override void EndAnim(bool resetForward)
        {
            // ChangeAnim is left running; only readiness is withdrawn.
            isReady = false;
            if (_waitStart != null)
                StopCoroutine(_waitStart);
            if (resetForward)
                Stop();
        }
    }
}
