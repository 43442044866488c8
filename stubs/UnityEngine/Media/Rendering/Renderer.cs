// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer,
// SpriteRenderer, ParticleSystemRenderer), MeshFilter and Mesh: plain drawing components that keep
// their materials, colour and size. Nothing is drawn; a renderer counts as visible while it is
// enabled on an active object, and its bounds come from its mesh (or are a point at its position).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = Array.Empty<Material>();
        // Slots whose material this renderer made (or was given through material/materials), so
        // reading `material` again does not copy it again.
        [NonSerialized] bool[] m_Owned = Array.Empty<bool>();

        internal override bool IsComponentEnabled => m_Enabled;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        // There is no camera picture; a renderer is seen while it is enabled on an active object.
        public bool isVisible => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        // The shared material of the first slot (assets are not copied).
        public Material sharedMaterial
        {
            get => Slots.Length > 0 ? Slots[0] : null;
            set
            {
                EnsureSlots(1);
                m_Materials[0] = value;
                m_Owned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Slots.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
                m_Owned = new bool[m_Materials.Length];
            }
        }

        // The first slot's material, copied for this renderer the first time it is read.
        public Material material
        {
            get
            {
                if (Slots.Length == 0) return null;
                return Instance(0);
            }
            set
            {
                EnsureSlots(1);
                m_Materials[0] = value;
                m_Owned[0] = value != null;
            }
        }

        // Every slot's material, each copied for this renderer the first time it is read.
        public Material[] materials
        {
            get
            {
                var slots = Slots;
                var result = new Material[slots.Length];
                for (int i = 0; i < slots.Length; i++) result[i] = Instance(i);
                return result;
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
                m_Owned = new bool[m_Materials.Length];
                for (int i = 0; i < m_Materials.Length; i++) m_Owned[i] = m_Materials[i] != null;
            }
        }

        // World-space box around what the renderer draws.
        public Bounds bounds
        {
            get
            {
                var t = transform;
                if (t == null) return default;
                var local = LocalBounds();
                if (!local.HasValue) return new Bounds(t.position, Vector3.zero);
                var b = local.Value;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3(
                        (i & 1) == 0 ? b.min.x : b.max.x,
                        (i & 2) == 0 ? b.min.y : b.max.y,
                        (i & 4) == 0 ? b.min.z : b.max.z);
                    var w = t.TransformPoint(corner);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), Math.Min(min.z, w.z));
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), Math.Max(max.z, w.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // The box in local space around what the kind of renderer draws, if it knows one.
        internal virtual Bounds? LocalBounds() => null;

        Material[] Slots => m_Materials ??= Array.Empty<Material>();

        Material Instance(int i)
        {
            if (m_Owned == null || m_Owned.Length != m_Materials.Length)
            {
                var owned = new bool[m_Materials.Length];
                if (m_Owned != null) Array.Copy(m_Owned, owned, Math.Min(m_Owned.Length, owned.Length));
                m_Owned = owned;
            }
            var shared = m_Materials[i];
            if (shared is null || m_Owned[i]) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_Materials[i] = copy;
            m_Owned[i] = true;
            return copy;
        }

        void EnsureSlots(int count)
        {
            var slots = Slots;
            if (slots.Length < count)
            {
                Array.Resize(ref m_Materials, count);
            }
            if (m_Owned == null || m_Owned.Length != m_Materials.Length)
            {
                var owned = new bool[m_Materials.Length];
                if (m_Owned != null) Array.Copy(m_Owned, owned, Math.Min(m_Owned.Length, owned.Length));
                m_Owned = owned;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds()
        {
            var filter = m_GameObject != null ? m_GameObject.GetComponent<MeshFilter>() : null;
            var mesh = filter != null ? filter.sharedMesh : null;
            return mesh != null ? mesh.m_Bounds : (Bounds?)null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        Color m_Color = Color.white;
        Vector2 m_Size = Vector2.one;

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        // The drawn size in local units (for sliced and tiled sprites).
        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Bounds? LocalBounds() => new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f));
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }
    }

    public class Mesh : Object
    {
        // The local box around the vertices (set by the asset).
        internal Bounds m_Bounds;
    }
}
