// Stand-in for UnityEngine.Collider and QueryTriggerInteraction: the base of the collider
// components. An enabled collider on an active object takes part in the Physics queries and in
// the trigger pass (PhysicsWorld); its world shape comes from its settings and the transform's
// position, rotation and scale.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public partial class Collider : Component
    {
        internal bool m_Enabled = true;
        internal bool m_IsTrigger;

        internal override bool IsComponentEnabled => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_Awoken) return;
                if (value && m_GameObject.activeInHierarchy) ObjectLifecycle.CallOnEnable(this);
                else if (!value) ObjectLifecycle.CallOnDisable(this);
            }
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // The Rigidbody on this object or the nearest parent, or null.
        public Rigidbody attachedRigidbody => m_GameObject != null ? m_GameObject.GetComponentInParent<Rigidbody>(true) : null;

        // The world box around the collider; empty while it is disabled or its object inactive.
        public Bounds bounds => IsLive ? WorldShape().Bounds : default;

        // The point of the collider nearest to `position` (the position itself when inside).
        public Vector3 ClosestPoint(Vector3 position) => PhysicsGeometry.ClosestPoint(WorldShape(), position);

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        // A ray against this collider alone (layers and trigger state do not matter).
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsLive) return false;
            if (!PhysicsGeometry.Raycast(WorldShape(), ray.origin, ray.direction, maxDistance, 0f, out float d, out var n))
                return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * d, normal = n, distance = d, collider = this };
            return true;
        }

        // ---- engine side ---------------------------------------------------------------------

        internal bool IsLive => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal PhysicsShape WorldShape()
        {
            var t = transform;
            if (t == null) return PhysicsShape.Sphere(Vector3.zero, 0f);
            return ShapeAt(t.position, t.rotation, t.lossyScale);
        }

        // The shape with the object placed at position/rotation (ComputePenetration asks so).
        internal virtual PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
            => PhysicsShape.Sphere(position, 0f);

        internal override void OnComponentEnable() => PhysicsWorld.Add(this);
        internal override void OnComponentDisable() => PhysicsWorld.Remove(this);

        // Helpers for the shapes.
        internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }
}
