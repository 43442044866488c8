// Stand-in for UnityEngine's Transform: position, rotation and scale relative to a parent, the
// child list in sibling order, and the world-space conversions built from the parent chain.
// Reparenting between active and inactive parents runs OnEnable/OnDisable.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected internal Transform()
        {
        }

        // ---- local -------------------------------------------------------------------------

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        // ---- world -------------------------------------------------------------------------

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        // The world scale, ignoring the skew a rotated parent with non-uniform scale would give.
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // A point from this transform's local space to world space.
        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        // A world point to this transform's local space.
        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(SafeDiv(p.x, m_LocalScale.x), SafeDiv(p.y, m_LocalScale.y), SafeDiv(p.z, m_LocalScale.z));
        }

        static float SafeDiv(float a, float b) => b == 0f ? 0f : a / b;

        // A direction from local to world space (rotation only).
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        // Turns forward toward a world point (world up as up).
        public void LookAt(Vector3 worldPosition) => LookToward(worldPosition, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp)
        {
            if (target != null) LookToward(target.position, worldUp);
        }

        void LookToward(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ---------------------------------------------------------------------

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException in this stub, where
        /// Unity throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        public bool IsChildOf(Transform parent)
        {
            if (parent == null) return false;
            for (var t = this; t != null; t = t.m_Parent)
                if (t == (object)parent) return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_Destroyed || parent == (object)m_Parent) return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot make a transform a child of its own descendant.");
                return;
            }
            var go = m_GameObject;
            bool wasActive = go != null && go.activeInHierarchy;
            SetParentInternal(parent, worldPositionStays);
            bool nowActive = go != null && go.activeInHierarchy;
            if (wasActive != nowActive)
            {
                if (nowActive) ObjectLifecycle.ActivateHierarchy(go);
                else ObjectLifecycle.DeactivateHierarchy(go);
            }
            // Only OnTransformParentChanged is sent here, unlike Unity, which also sends
            // OnTransformChildrenChanged to the old and new parents.
            NotifyParentChanged(this);
        }

        // Moves the transform under a new parent without activation callbacks (the cloner and
        // Resources use it on objects that are not live yet).
        internal void SetParentInternal(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPos = default;
            Quaternion worldRot = default;
            Vector3 worldScale = default;
            if (worldPositionStays)
            {
                worldPos = position;
                worldRot = rotation;
                worldScale = lossyScale;
            }
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (worldPositionStays)
            {
                rotation = worldRot;
                position = worldPos;
                if (parent != null)
                {
                    var ps = parent.lossyScale;
                    m_LocalScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
                }
                else
                {
                    m_LocalScale = worldScale;
                }
            }
        }

        static void NotifyParentChanged(Transform t)
        {
            foreach (var c in t.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                    MessageCache.Call(MessageCache.Get(mb.GetType()).OnTransformParentChanged, mb);
            foreach (var child in t.m_Children.ToArray())
                NotifyParentChanged(child);
        }

        public void SetAsLastSibling()
        {
            // A root transform is left where it is in this stub, unlike Unity, which moves a root
            // object to the end of its scene's root order.
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Add(this);
        }

        // A child by name, or by a path like "Panel/Button" through the children.
        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in t.m_Children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // Enumerates the children as they are when the loop starts, so it may reparent or
        // destroy them.
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }
}
