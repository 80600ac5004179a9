/*
 * Relays collision and trigger enter messages from child colliders to a ColliderListener higher
 * up. In its Awake, the listener adds a ColliderBridge to each child collider's object and
 * registers with it. Unity messages each bridge, the bridge calls every registered listener, and
 * the listener invokes its delegates.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ToolScripts.ColliderBridge
{
    public class ColliderBridge : MonoBehaviour
    {
        public List<ColliderListener> _listeners = new List<ColliderListener>();
        public void AddListener(ColliderListener l)
        {
            _listeners.Add(l);
        }

        private void OnCollisionEnter(Collision collision)
        {
            foreach (var listener in _listeners)
            {
                // Unity's null check skips listeners that have been destroyed.
                if (listener)
                {
                    listener.OnCollisionEnter(collision);
                }
            }
        }
        private void OnTriggerEnter(Collider other)
        {
            foreach (var listener in _listeners)
            {
                if (listener)
                {
                    listener.OnTriggerEnter(other);
                }
            }
        }
    }

    public class ColliderListener : MonoBehaviour
    {
        public CollisionDelegate onCollisionEnter;
        public CollisionDelegate onCollisionStay;
        public CollisionDelegate onCollisionExit;

        public TriggerDelegate onTriggerEnter;
        public TriggerDelegate onTriggerStay;
        public TriggerDelegate onTriggerExit;

        public Collider[] colliders;

        private void Awake()
        {
            // Only colliders on children that are active at Awake get a bridge.
            colliders = GetComponentsInChildren<Collider>();
            foreach (var collider in colliders)
            {
                // Unity already messages this object about its own colliders.
                if (collider.gameObject == gameObject) continue;
                var cb = collider.gameObject.GetComponent<ColliderBridge>();
                if (!cb)
                {
                    cb = collider.gameObject.AddComponent<ColliderBridge>();
                }
                // Several listeners can share one bridge on the same object.
                cb.AddListener(this);
            }
        }

        /// <summary>
        /// Public so that bridges can call it. Unity also calls it for colliders on the listener's
        /// own object.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            onCollisionEnter?.Invoke(collision);
        }

        public void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(other);
        }
    }
}
