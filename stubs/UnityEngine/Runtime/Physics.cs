// Plain stand-in for Unity's engine: physics (Rigidbody integration, box overlaps for enter messages, raycasts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation = true;
        public const int DefaultRaycastLayers = -5;

        static HashSet<long> touching = new HashSet<long>();

        internal static void ResetState() => touching.Clear();

        /// <summary>One step: integrate dynamic bodies, then send enter messages for pairs that start to overlap.</summary>
        public static void Simulate(float step)
        {
            // Unlike Unity, overlapping bodies are not pushed apart or bounced here. This step
            // only moves bodies and sends enter messages; it never sends stay or exit messages.
            foreach (var rb in Engine.bodies.ToArray())
                if (!rb.destroyed && rb.gameObject.activeInHierarchy)
                    rb.Integrate(step);

            // Every collider, spheres and capsules included, is tested as its world axis-aligned
            // box, while Unity tests the real shape. Round or rotated colliders can therefore
            // report contact earlier than they would in Unity.
            var boxes = new List<(Collider collider, Bounds bounds, Rigidbody body)>();
            foreach (var c in Engine.colliders)
                if (!c.destroyed && c.enabled && c.gameObject.activeInHierarchy)
                    boxes.Add((c, c.bounds, c.attachedRigidbody));
            boxes.Sort((a, b) => a.bounds.min.x.CompareTo(b.bounds.min.x));

            var now = new HashSet<long>();
            var entered = new List<(Collider a, Collider b)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                var a = boxes[i];
                float maxX = a.bounds.max.x;
                for (int j = i + 1; j < boxes.Count && boxes[j].bounds.min.x <= maxX; j++)
                {
                    var b = boxes[j];
                    if (a.body == null && b.body == null || a.body != null && a.body == b.body)
                        continue;
                    if (!a.bounds.Intersects(b.bounds))
                        continue;
                    long key = Key(a.collider, b.collider);
                    now.Add(key);
                    if (!touching.Contains(key))
                        entered.Add((a.collider, b.collider));
                }
            }
            touching = now;

            foreach (var (a, b) in entered)
            {
                if (a.destroyed || b.destroyed)
                    continue;
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter", new Collision(b, a));
                    Send(b, "OnCollisionEnter", new Collision(a, b));
                }
            }
        }

        static long Key(Collider a, Collider b)
        {
            int x = Math.Min(a.instanceId, b.instanceId), y = Math.Max(a.instanceId, b.instanceId);
            return ((long)x << 32) | (uint)y;
        }

        static void Send(Collider self, string message, object arg)
        {
            SendTo(self.gameObject, message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
                SendTo(body.gameObject, message, arg);
        }

        static void SendTo(GameObject go, string message, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                    Engine.CallMessage(mb, message, arg);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var dir = direction.normalized;
            bool hit = false;
            // Rays are tested against each collider's axis-aligned box, not its exact shape as in
            // Unity. A hit on a sphere, capsule or rotated box can therefore land short of its
            // surface.
            foreach (var c in Engine.colliders)
            {
                if (c.destroyed || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (RayBox(origin, dir, c.bounds, out float distance, out Vector3 normal) && distance <= maxDistance &&
                    (!hit || distance < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, distance = distance, normal = normal, collider = c };
                }
            }
            return hit;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>Slab test; a ray that starts inside the box does not hit it (as in Unity).</summary>
        static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            Vector3 min = box.min, max = box.max;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z;
                float d = i == 0 ? dir.x : i == 1 ? dir.y : dir.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            if (axis < 0 || tMin < 0f)
                return false;
            distance = tMin;
            float sign = (axis == 0 ? dir.x : axis == 1 ? dir.y : dir.z) > 0 ? -1f : 1f;
            normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            return true;
        }
    }

    /// <summary>An axis-aligned box in world space.</summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public bool Intersects(Bounds b)
        {
            Vector3 aMin = min, aMax = max, bMin = b.min, bMax = b.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        public bool Contains(Vector3 p)
        {
            Vector3 aMin = min, aMax = max;
            return p.x >= aMin.x && p.x <= aMax.x && p.y >= aMin.y && p.y <= aMax.y && p.z >= aMin.z && p.z <= aMax.z;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public class Collision
    {
        readonly Collider _collider;
        readonly Vector3 _relativeVelocity;

        public Collision() { }

        /// <summary>Stand-in only: a collision with <paramref name="other"/>, for calling a handler by hand.</summary>
        public Collision(Collider other, Vector3 relativeVelocity)
        {
            _collider = other;
            _relativeVelocity = relativeVelocity;
        }

        /// <summary>What <paramref name="self"/> hit: <paramref name="other"/>.</summary>
        internal Collision(Collider other, Collider self)
        {
            _collider = other;
            var a = self.attachedRigidbody;
            var b = other.attachedRigidbody;
            _relativeVelocity = (a != null ? a.velocity : Vector3.zero) - (b != null ? b.velocity : Vector3.zero);
        }

        public Collider collider => _collider;
        public Rigidbody rigidbody => _collider?.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : _collider?.transform;
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : _collider?.gameObject;
        public Vector3 relativeVelocity => _relativeVelocity;
    }

    public sealed class Rigidbody : Component
    {
        [NonSerialized] public Vector3 velocity;
        /// <summary>
        /// This value is only stored. Integrate never applies it, so unlike in Unity a body never
        /// turns on its own.
        /// </summary>
        [NonSerialized] public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public bool isKinematic;
        public bool useGravity = true;
        [NonSerialized] Vector3 _force, _acceleration, _impulse, _velocityChange;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _acceleration += force; break;
                case ForceMode.Impulse: _impulse += force; break;
                default: _velocityChange += force; break;
            }
        }

        /// <summary>
        /// The transform moves at once here, while Unity applies MovePosition during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;

        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;

        /// <summary>
        /// This is empty because the stub has no sleeping bodies: every active, non-kinematic body
        /// is integrated on each step.
        /// </summary>
        public void WakeUp() { }

        internal void Integrate(float dt)
        {
            if (isKinematic)
            {
                _force = _acceleration = _impulse = _velocityChange = Vector3.zero;
                return;
            }
            if (useGravity)
                velocity += Physics.gravity * dt;
            float m = mass > 0f ? mass : 1f;
            velocity += _force / m * dt + _acceleration * dt + _impulse / m + _velocityChange;
            _force = _acceleration = _impulse = _velocityChange = Vector3.zero;
            if (drag > 0f)
                velocity *= Mathf.Clamp01(1f - drag * dt);
            transform.position += velocity * dt;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => gameObject?.GetComponentInParent<Rigidbody>();

        /// <summary>The world-space box around this collider (a rotated box gives its enclosing box).</summary>
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var scale = t.lossyScale;
                var half = Vector3.Scale(LocalSize, scale) * 0.5f;
                var rot = t.rotation;
                Vector3 ax = rot * new Vector3(half.x, 0, 0), ay = rot * new Vector3(0, half.y, 0), az = rot * new Vector3(0, 0, half.z);
                var extents = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(t.TransformPoint(LocalCenter), extents * 2f);
            }
        }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * (2f * radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(2f * radius, Math.Max(height, 2f * radius), 2f * radius);
    }
}
