/*
 * Runs the swing move as a state machine. A first Jump goes from Waiting to Jumping. A collision
 * with a Swing object goes to OnSwing, where the parent follows the swing and the loop animation
 * is scrubbed. A second Jump goes to Falling, and touching Ground goes to Grounded and resumes
 * running. Dropping below the jump's starting height calls Die, which fails the actor and returns
 * it to Waiting. Collisions from the child colliders arrive through the ColliderListener added in
 * Awake.
 */
using System.Collections;
using System.Collections.Generic;
using ToolScripts.ColliderBridge;
using UnityEngine;

namespace Anims
{
    public class SwingAnim : AnimationBase
    {
        /// <summary>
        /// StartAnim makes these non-kinematic so the hands collide physically.
        /// </summary>
        [SerializeField] private List<Rigidbody> handColliders = new List<Rigidbody>();
        public SwingState swingState;
        public bool ApplyRootMotion { get; private set; }
        /// <summary>
        /// Subtracted along the parent's up and forward axes to hang the actor below the swing
        /// anchor.
        /// </summary>
        [SerializeField] private Vector3 actorPositionOffset;

        private GameObject _activeSwing;
        private ToolScripts.AnimationScript _animationScript;

        /// <summary>
        /// The height at the start of the jump. Falling below it while Jumping, or more than 0.75
        /// below it after leaving the swing, counts as a fall, and Ground ignores contacts more
        /// than 0.5 below it.
        /// </summary>
        private float _safePosition;
        private ColliderListener _colliderListener;

        public enum SwingState
        {
            Waiting,
            Jumping,
            OnSwing,
            Falling,
            Grounded
        }

        /// <summary>
        /// The listener is added in Awake so that Start can subscribe to it.
        /// </summary>
        protected new void Awake()
        {
            base.Awake();
            _colliderListener = gameObject.AddComponent<ColliderListener>();
        }

        private void Start()
        {
            _colliderListener.onCollisionEnter += OnCollision;
        }

        private void Update()
        {
            if (isReady && swingState == SwingState.OnSwing)
            {
                FollowSwing();
            }
        }

        private void FollowSwing()
        {
            var parent = transform.parent;
            // Moves the parent, not this transform, so the whole actor follows the swing.
            Vector3 target = _activeSwing.transform.position - parent.up * actorPositionOffset.y - parent.forward * actorPositionOffset.z;
            parent.position = target;
        }

        private void UpdateSwingAnim()
        {
            if (anim.GetCurrentAnimatorStateInfo(layerIndex).IsName("Swing Loop"))
            {
                var position = _animationScript.GetSwingPosition();
                position = Remap(position, 0f, 1f, 0.7f, 1f);
                anim.Play("Swing Loop", layerIndex, position);
            }
        }

        /// <summary>
        /// Maps the swing position from 0–1 to 0.7–1 of the loop clip, for example 0.5 becomes
        /// 0.85.
        /// </summary>
        private IEnumerator SwingLoop()
        {
            yield return new WaitForSeconds(1.2f);
            while (swingState == SwingState.OnSwing)
            {
                var position = _animationScript.GetSwingPosition();
                position = Remap(position, 0f, 1f, 0.7f, 1f);
                anim.Play("Swing Loop", layerIndex, position);

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Applies the animator's root motion to the rigidbody only during the jump and only for
        /// states tagged Motion.
        /// </summary>
        private void OnAnimatorMove()
        {
            if (ApplyRootMotion)
            {
                if (anim.GetCurrentAnimatorStateInfo(layerIndex).IsTag("Motion"))
                {
                    rigid.position += anim.deltaPosition;
                }
            }
        }

        /// <summary>
        /// Clears any earlier run: it stops coroutines, makes the body kinematic and sets Waiting.
        /// Jump works only after startDuration has passed.
        /// </summary>
        public override void StartAnim()
        {
            isReady = false;
            ApplyRootMotion = false;
            StopAllCoroutines();
            ResetRigid();
            swingState = SwingState.Waiting;
            animControl.SetInnerState(false);
            SetColliders(true);
            StartCoroutine(ChangeAnim());
            StartCoroutine(WaitStart());

            StartCoroutine(EaseForwardDown());
        }

        private void SetColliders(bool state)
        {
            foreach (var rb in handColliders)
            {
                rb.isKinematic = !state;
            }
        }

        /// <summary>
        /// Lowers Forward by 0.02 per frame for up to 0.3 s or until it reaches 0, so the total
        /// drop depends on frame count.
        /// </summary>
        private IEnumerator EaseForwardDown()
        {
            float timer = 0.3f;
            float forwardValue = anim.GetFloat("Forward");
            while (timer > 0 && forwardValue > 0)
            {
                forwardValue -= 0.02f;
                anim.SetFloat("Forward", forwardValue);
                timer = timer - Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator WaitStart()
        {
            yield return new WaitForSeconds(startDuration);
            isReady = true;
        }

        /// <summary>
        /// A single call makes at most one transition, because after the Waiting branch the state
        /// is Jumping.
        /// </summary>
        public void Jump()
        {
            if (isReady)
            {
                if (swingState == SwingState.Waiting)
                {
                    anim.SetBool("StartSwing", true);
                    swingState = SwingState.Jumping;
                    ApplyRootMotion = true;
                    StartCoroutine(JumpToSwing());
                }
                if (swingState == SwingState.OnSwing)
                {
                    JumpFromSwing();
                }
            }
        }

        /// <summary>
        /// The force is applied once at the jump, then an extra downward push is added each frame.
        /// The loop runs until the swing is caught or the actor lands.
        /// </summary>
        IEnumerator JumpToSwing()
        {
            rigid.isKinematic = false;
            _safePosition = transform.position.y;
            var jumpPosition = transform.parent.forward * 1.0f + Vector3.up;
            rigid.AddForce(jumpPosition * 36f);
            while (swingState == SwingState.Jumping || swingState == SwingState.Falling)
            {
                if (transform.position.y < _safePosition && swingState == SwingState.Jumping)
                {
                    anim.SetBool("IsFalling", true);
                    swingState = SwingState.Falling;
                    StartCoroutine(Die());
                }

                rigid.AddForce(Vector3.down * 1.65f);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Clearing isReady blocks further jumps and collisions until StartAnim runs again.
        /// </summary>
        IEnumerator Die()
        {
            control.Fail(Vector3.zero);
            yield return new WaitForSeconds(.65f);
            swingState = SwingState.Waiting;
            isReady = false;
        }

        private void CatchSwing()
        {
            swingState = SwingState.OnSwing;
            StartCoroutine(SwingLoop());
            // Making the body kinematic lets FollowSwing position the actor directly.
            ResetRigid();
            anim.SetBool("OnSwing", true);
        }

        private void JumpFromSwing()
        {
            swingState = SwingState.Falling;
            anim.SetBool("OnSwing", false);
            StartCoroutine(JumpToGround());
        }

        /// <summary>
        /// The `die` flag ensures Die starts only once. The loop ends when Ground sets Grounded or
        /// Die sets Waiting.
        /// </summary>
        IEnumerator JumpToGround()
        {
            rigid.isKinematic = false;
            var die = false;
            var jumpPosition = transform.parent.forward * 1.0f + Vector3.up;
            rigid.AddForce(jumpPosition * 30f);
            while (swingState == SwingState.Falling)
            {
                if (transform.position.y < _safePosition - .75f && !die)
                {
                    anim.SetBool("IsFalling", true);
                    die = true;
                    StartCoroutine(Die());
                }

                rigid.AddForce(Vector3.down*1.65f);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Rejects a ground contact more than 0.5 below the jump height. Otherwise it snaps the
        /// parent back onto the stage path and switches to running.
        /// </summary>
        private void Ground()
        {
            if (transform.position.y < _safePosition - 0.5f)
                return;
            swingState = SwingState.Grounded;
            ApplyRootMotion = false;
            anim.SetBool("StartSwing", false);
            anim.SetBool("OnSwing", false);
            anim.SetBool("IsFalling", false);
            anim.SetTrigger("Finish");

            ResetRigid();

            animControl.SetInnerState(true);

            var pos = control.CurrentStage.ReCalculateCurrentPosition(control);
            transform.parent.position = pos;

            GetComponent<AnimController>().SetMoveType(MoveType.run, transform.parent.forward);

        }

        /// <summary>
        /// Linear remap, for example Remap(0.5, 0, 1, 0.7, 1) gives 0.85.
        /// </summary>
        private static float Remap(float value, float from1, float to1, float from2, float to2)
        {
            return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
        }

        private void ResetRigid()
        {
            rigid.velocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;
            rigid.isKinematic = true;
        }

        public override void EndAnim(bool resetForward)
        {
            isReady = false;
            anim.SetBool("OnSwing", false);
            anim.SetBool("StartSwing", false);
            anim.SetBool("IsFalling", false);

            ResetRigid();
            Stop();
        }

        private void OnCollision(Collision collision)
        {
            if (isReady)
            {
                if (collision.transform.CompareTag("Swing") && swingState == SwingState.Jumping)
                {
                    // The child capsule collider's object is the anchor that FollowSwing tracks,
                    // and its parent's AnimationScript supplies the swing position.
                    _activeSwing = collision.gameObject.GetComponentInChildren<CapsuleCollider>().gameObject;
                    _animationScript = _activeSwing.GetComponentInParent<ToolScripts.AnimationScript>();
                    CatchSwing();
                }

                if (swingState == SwingState.Falling && collision.transform.CompareTag("Ground"))
                {
                    Ground();
                }
            }
        }
    }
}
