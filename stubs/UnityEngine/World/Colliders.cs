// Stand-in for UnityEngine's SphereCollider, BoxCollider, CapsuleCollider and MeshCollider: their
// settings, and the world shape each gives the physics queries. A box turns with its object; a
// mesh collider counts as the box around its mesh (the mesh of the MeshFilter beside it when none
// is set; a unit box when there is no mesh).
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        internal Vector3 m_Center;
        internal float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public float radius { get => m_Radius; set { m_Radius = value; ShapeChanged(); } }

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var c = position + rotation * Vector3.Scale(scale, m_Center);
            float s = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            return PhysicsShape.Sphere(c, Math.Abs(m_Radius) * s);
        }
    }

    public class BoxCollider : Collider
    {
        internal Vector3 m_Center;
        internal Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; ShapeChanged(); } }

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
            => PhysicsShape.Box(position + rotation * Vector3.Scale(scale, m_Center), rotation, Abs(Vector3.Scale(scale, m_Size)) * 0.5f);
    }

    public class CapsuleCollider : Collider
    {
        internal Vector3 m_Center;
        internal float m_Radius = 0.5f;
        internal float m_Height = 2f;
        // 0 = X, 1 = Y, 2 = Z
        internal int m_Direction = 1;

        public Vector3 center { get => m_Center; set { m_Center = value; ShapeChanged(); } }
        public float radius { get => m_Radius; set { m_Radius = value; ShapeChanged(); } }
        public float height { get => m_Height; set { m_Height = value; ShapeChanged(); } }
        public int direction { get => m_Direction; set { m_Direction = value; ShapeChanged(); } }

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
            => CapsuleShape(position, rotation, scale, m_Center, m_Radius, m_Height, m_Direction);

        // A capsule along local axis `axis`, scaled as Unity scales one: the radius by the larger
        // of the other two axes' scale, the height by the axis's own.
        internal static PhysicsShape CapsuleShape(Vector3 position, Quaternion rotation, Vector3 scale, Vector3 center, float radius, float height, int axis)
        {
            var c = position + rotation * Vector3.Scale(scale, center);
            float r, h;
            Vector3 dir;
            switch (axis)
            {
                case 0: r = Math.Abs(radius) * MaxAbs(scale.y, scale.z); h = Math.Abs(height * scale.x); dir = Vector3.right; break;
                case 2: r = Math.Abs(radius) * MaxAbs(scale.x, scale.y); h = Math.Abs(height * scale.z); dir = Vector3.forward; break;
                default: r = Math.Abs(radius) * MaxAbs(scale.x, scale.z); h = Math.Abs(height * scale.y); dir = Vector3.up; break;
            }
            float half = Math.Max(0f, h * 0.5f - r);
            var d = rotation * dir * half;
            return PhysicsShape.Capsule(c - d, c + d, r);
        }
    }

    public class MeshCollider : Collider
    {
        internal Mesh m_Mesh;
        internal bool m_Convex;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get => m_Convex; set => m_Convex = value; }

        internal override bool CachesShape => false;

        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var mesh = m_Mesh;
            if (mesh == null && m_GameObject != null)
                mesh = m_GameObject.GetComponent<MeshFilter>()?.sharedMesh;
            var local = mesh != null ? mesh.m_Bounds : default;
            if (local.size == Vector3.zero) local = new Bounds(Vector3.zero, Vector3.one);
            return PhysicsShape.Box(position + rotation * Vector3.Scale(scale, local.center), rotation, Abs(Vector3.Scale(scale, local.size)) * 0.5f);
        }
    }
}
