/*
 * Climb-up animation. It sets IsUpClimb and stays unready for startDuration without moving the
 * parent. At the end it applies root motion on Motion-tagged states for endDuration, then glides
 * the parent toward the stage's recalculated position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

        public class ClimbUpAnim : AnimationBase
    {
        private bool applyRootMotion = false;
        public override void StartAnim()
        {
            isReady = false;
            StartCoroutine(ChangeAnim());
            StartCoroutine(WaitStart());
            anim.SetBool("IsUpClimb", true);
        }

        IEnumerator WaitStart()
        {
            yield return new WaitForSeconds(startDuration);
            // Unlike the forward climb, no repositioning happens when the start window ends.
            isReady = true;
        }

        public override void EndAnim(bool resetForward)
        {
            isReady = false;
            anim.SetBool("IsUpClimb", false);
            base.Stop();
            StartCoroutine(WaitFinish());
        }

        IEnumerator WaitFinish()
        {
            applyRootMotion =true;
            yield return new WaitForSeconds(endDuration);
            applyRootMotion = false;
            ActorControllerBase actor = GetComponentInParent<ActorControllerBase>();
            Vector3 nextPosition = actor.CurrentStage.ReCalculateCurrentPosition(actor);
            StartCoroutine(NextPosition(nextPosition));
        }

        void OnAnimatorMove()
        {
            if (applyRootMotion)
            {
	            // Unity skips automatic root motion because this callback exists, so only the
	            // Motion-tagged delta moves the parent.
	            if(anim.GetCurrentAnimatorStateInfo(layerIndex).IsTag("Motion"))
	            {
	                transform.parent.position += anim.deltaPosition;
	            }
            }
        }

        IEnumerator NextPosition(Vector3 nextPosition)
        {
            // Lerps with factor deltaTime * 5 for 0.2 s. At 60 fps that is about 12 frames of
            // roughly 8% each, covering about two thirds of the gap.
            float timer = .2f;

            while (timer > 0)
            {
                transform.parent.position = Vector3.Lerp (transform.parent.position, nextPosition, Time.deltaTime * 5);
                timer -= Time.deltaTime;
                yield return new WaitForEndOfFrame ();
            }   
        }
    }
