// Stand-in for UnityEngine.Terrain, TerrainData and TerrainCollider: a flat terrain. Its ground
// lies at the Terrain object's y over the rectangle [x, x + size.x] x [z, z + size.z]; every height
// reads 0 (relative to the terrain, as Unity's SampleHeight is). The TerrainCollider is that
// rectangle as a solid slab: its top is the ground, its bottom size.y (at least 1) below.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class TerrainData : Object
    {
        internal Vector3 m_Size = new Vector3(1000f, 600f, 1000f);
        internal int m_HeightmapResolution = 513;

        public Vector3 size { get => m_Size; set => m_Size = value; }

        public int heightmapResolution { get => m_HeightmapResolution; set => m_HeightmapResolution = value; }

        // Heights relative to the terrain: flat, so 0.
        public float GetHeight(int x, int y) => 0f;

        public float GetInterpolatedHeight(float x, float y) => 0f;

        // Normalised heights (0..1 of size.y) of a block of the heightmap: flat, so zeros.
        public float[,] GetHeights(int xBase, int yBase, int width, int height) => new float[height, width];
    }

    public class Terrain : Behaviour
    {
        static readonly List<Terrain> s_Active = new List<Terrain>();

        internal TerrainData m_TerrainData;

        public TerrainData terrainData { get => m_TerrainData; set => m_TerrainData = value; }

        // The first enabled terrain, or null.
        public static Terrain activeTerrain => s_Active.Count > 0 ? s_Active[0] : null;

        // Every enabled terrain on an active object.
        public static Terrain[] activeTerrains => s_Active.ToArray();

        // The ground height under the world position, relative to the terrain's y: 0 (flat).
        public float SampleHeight(Vector3 worldPosition)
            => m_TerrainData != null ? m_TerrainData.GetInterpolatedHeight(0f, 0f) : 0f;

        public Vector3 GetPosition() => transform.position;

        internal override void OnComponentEnable()
        {
            if (!s_Active.Contains(this)) s_Active.Add(this);
        }

        internal override void OnComponentDisable() => s_Active.Remove(this);

        // Whether (x, z) lies over this terrain's rectangle.
        internal bool Covers(float x, float z)
        {
            if (m_TerrainData == null) return false;
            var p = transform.position;
            var s = m_TerrainData.m_Size;
            return x >= p.x && x <= p.x + s.x && z >= p.z && z <= p.z + s.z;
        }

        // The first enabled terrain over (x, z), or null.
        internal static Terrain Under(float x, float z)
        {
            foreach (var t in s_Active)
                if (t.Covers(x, z)) return t;
            return null;
        }
    }

    public class TerrainCollider : Collider
    {
        internal TerrainData m_TerrainData;

        // Its own data, or else that of the Terrain beside it.
        public TerrainData terrainData
        {
            get
            {
                if (m_TerrainData != null) return m_TerrainData;
                var terrain = m_GameObject != null ? m_GameObject.GetComponent<Terrain>() : null;
                return terrain != null ? terrain.terrainData : null;
            }
            set => m_TerrainData = value;
        }

        internal override bool CachesShape => false;

        // Terrains do not turn or scale: only the position counts.
        internal override PhysicsShape ShapeAt(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var data = terrainData;
            if (data == null) return PhysicsShape.Sphere(position, 0f);
            var s = data.m_Size;
            float depth = Math.Max(1f, Math.Abs(s.y));
            var center = new Vector3(position.x + s.x * 0.5f, position.y - depth * 0.5f, position.z + s.z * 0.5f);
            return PhysicsShape.Box(center, Quaternion.identity, new Vector3(Math.Abs(s.x) * 0.5f, depth * 0.5f, Math.Abs(s.z) * 0.5f));
        }
    }
}
