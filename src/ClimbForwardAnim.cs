/*
 * Climb-forward animation. It sets IsForwardClimb and blocks readiness for startDuration. During
 * the start and end windows it moves the parent by the Animator's root delta on states tagged
 * Motion. After each window it snaps the parent to the position the current stage recalculates for
 * the actor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

    public class ClimbForwardAnim : AnimationBase
    {
        private bool applyRootMotion = false;
        public override void StartAnim()
        {
            isReady = false;
            StartCoroutine(ChangeAnim());
            StartCoroutine(WaitStart());
            anim.SetBool("IsForwardClimb", true);
            // Root motion is on during the start window, so the climb-over movement comes from the
            // clip.
            applyRootMotion = true;
        }

        IEnumerator WaitStart()
        {
            yield return new WaitForSeconds(startDuration);
            isReady = true;
            applyRootMotion = false;
            ActorControllerBase actor = GetComponentInParent<ActorControllerBase>();
            // Snaps to the stage's position so drift from root motion does not carry into the next
            // move.
            transform.parent.position = actor.CurrentStage.ReCalculateCurrentPosition(actor);
        }

        public override void EndAnim(bool resetForward)
        {
            isReady = false;
            anim.SetBool("IsForwardClimb", false);
            base.Stop();
            StartCoroutine(WaitFinish());
        }

        IEnumerator WaitFinish()
        {
            applyRootMotion =true;
            yield return new WaitForSeconds(endDuration);
            applyRootMotion = false;
            ActorControllerBase actor = GetComponentInParent<ActorControllerBase>();
            transform.parent.position = actor.CurrentStage.ReCalculateCurrentPosition(actor);
        }

        void OnAnimatorMove()
        {
            // Because this callback is defined, Unity does not apply root motion itself; only this
            // manual delta moves the parent.
            if (applyRootMotion)
            {
	            if(anim.GetCurrentAnimatorStateInfo(layerIndex).IsTag("Motion"))
	            {
	                transform.parent.position += anim.deltaPosition;
	            }
            }
        }
    }
