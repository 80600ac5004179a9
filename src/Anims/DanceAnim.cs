using System.Collections;
using UnityEngine;

namespace Anims
{
    /// <summary>
    /// Finish dance (AnimController sets DanceId): stands still, fades its layer in and is ready
    /// after startDuration.
    /// </summary>
    public class DanceAnim : AnimationBase
    {
        private Coroutine _waitStart;

        public override void StartAnim()
        {
            isReady = false;
            StopAllCoroutines();
            Stop();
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
            isReady = false;
            if (_waitStart != null)
                StopCoroutine(_waitStart);
            Stop();
        }
    }
}
