// Plain stand-in for Final IK's RootMotion.FinalIK.RagdollUtility (switches a character between animation and ragdoll).
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class RagdollUtility : MonoBehaviour
    {
        /// <summary>Animator on this object off; every Rigidbody here and below dynamic.</summary>
        public void EnableRagdoll()
        {
            SetAnimatorEnabled(false);
            foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>())
                body.isKinematic = false;
        }

        /// <summary>The reverse: every Rigidbody here and below kinematic; the Animator back on.</summary>
        public void DisableRagdoll()
        {
            foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>())
                body.isKinematic = true;
            SetAnimatorEnabled(true);
        }

        void SetAnimatorEnabled(bool on)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null)
                animator.enabled = on;
        }
    }
}
