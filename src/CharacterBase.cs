/*
 * Keeps the first child as an inner body shifted sideways by PositionOffset. ResetPlayer stops
 * that body and returns it to its offset; AnimController calls ResetPlayer when leaving ragdoll.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

    public class CharacterBase : MonoBehaviour
    {
        public int characterId = 0;
        public AnimController animController;
        public Animator Animator { get; private set; }
        public SkinnedMeshRenderer meshRenderer;

        private Rigidbody _rigidbody;
        [NonSerialized] public GameObject InnerGameObject;
        float _positionOffset = 0;
        public float PositionOffset 
        {
          get
          {
            return _positionOffset;
          }
          set
          {
            _positionOffset = value;
            // The setter moves the inner object at once, so InnerGameObject must be assigned
            // before the first write.
            InnerGameObject.transform.localPosition = Vector3.right * _positionOffset;
          }
        }
        private void Awake()
        {
            InnerGameObject = transform.GetChild(0).gameObject;
            // Writing back the current x resets the child's local position to (x, 0, 0).
            PositionOffset = InnerGameObject.transform.localPosition.x;
            Animator = GetComponent<Animator>();
            _rigidbody = InnerGameObject.GetComponent<Rigidbody>();
        }

        public void ResetPlayer()
        {
          // Clears motion, restores the offset position and an identity rotation, then makes the
          // inner body dynamic again.
          _rigidbody.velocity = Vector3.zero;
          _rigidbody.angularVelocity = Vector3.zero;
          InnerGameObject.transform.localPosition = Vector3.right * PositionOffset;
          InnerGameObject.transform.localRotation = Quaternion.identity;
          InnerGameObject.GetComponent<Rigidbody>().isKinematic = false;
        }

        void Update()
        {
          // The B key triggers the same reset on every press.
          if (Input.GetKeyDown(KeyCode.B))
          {
              ResetPlayer();
          }
        }
    }
