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
        public Bounds bounds
        {
            get
            {
                if (!IsLive) return default;
                WorldShape(out var box);
                return box;
            }
        }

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

        // The world shape, kept between calls while the transform chain (each level's parent and
        // local position, rotation, scale) and the settings stay the same.
        internal PhysicsShape WorldShape()
        {
            var t = transform;
            if (t == null) return PhysicsShape.Sphere(Vector3.zero, 0f);
            if (!CachesShape) return ShapeAt(t.position, t.rotation, t.lossyScale);
            if (m_CachedVersion == m_SettingsVersion && ChainUnchanged(t)) return m_CachedShape;
            m_CachedShape = ShapeAt(t.position, t.rotation, t.lossyScale);
            m_CachedBounds = m_CachedShape.Bounds;
            m_CachedVersion = m_SettingsVersion;
            Snapshot(t);
            return m_CachedShape;
        }

        // The world shape and the box around it.
        internal PhysicsShape WorldShape(out Bounds worldBounds)
        {
            var shape = WorldShape();
            worldBounds = CachesShape ? m_CachedBounds : shape.Bounds;
            return shape;
        }

        [NonSerialized] Bounds m_CachedBounds;

        [NonSerialized] PhysicsShape m_CachedShape;
        [NonSerialized] int m_CachedVersion = -1;
        [NonSerialized] int m_SettingsVersion;
        [NonSerialized] Transform[] m_Chain;
        [NonSerialized] Vector3[] m_ChainPosition;
        [NonSerialized] Quaternion[] m_ChainRotation;
        [NonSerialized] Vector3[] m_ChainScale;

        // False for shapes that depend on other objects (a mesh, terrain data).
        internal virtual bool CachesShape => true;

        // The settings setters call this so the shape is worked out again.
        internal void ShapeChanged() => m_SettingsVersion++;

        bool ChainUnchanged(Transform t)
        {
            var chain = m_Chain;
            if (chain == null) return false;
            int i = 0;
            for (; t != null; t = t.m_Parent, i++)
            {
                if (i >= chain.Length || !ReferenceEquals(chain[i], t)) return false;
                if (!Same(t.m_LocalPosition, m_ChainPosition[i]) || !Same(t.m_LocalScale, m_ChainScale[i])) return false;
                var q = t.m_LocalRotation;
                var r = m_ChainRotation[i];
                if (q.x != r.x || q.y != r.y || q.z != r.z || q.w != r.w) return false;
            }
            return i == chain.Length;
        }

        static bool Same(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

        void Snapshot(Transform t)
        {
            int depth = 0;
            for (var p = t; p != null; p = p.m_Parent) depth++;
            if (m_Chain == null || m_Chain.Length != depth)
            {
                m_Chain = new Transform[depth];
                m_ChainPosition = new Vector3[depth];
                m_ChainRotation = new Quaternion[depth];
                m_ChainScale = new Vector3[depth];
            }
            int i = 0;
            for (var p = t; p != null; p = p.m_Parent, i++)
            {
                m_Chain[i] = p;
                m_ChainPosition[i] = p.m_LocalPosition;
                m_ChainRotation[i] = p.m_LocalRotation;
                m_ChainScale[i] = p.m_LocalScale;
            }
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
