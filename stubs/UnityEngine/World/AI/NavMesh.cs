// Stand-in for UnityEngine.AI's NavMesh, NavMeshPath, NavMeshPathStatus and NavMeshHit: there is
// no navigation mesh. Every point counts as on the mesh: SamplePosition answers the point itself,
// put on the ground of the flat terrain under it if there is one (failing when that is farther
// than maxDistance), and CalculatePath answers the straight path [from, to].
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2,
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = Array.Empty<Vector3>();

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => (Vector3[])m_Corners.Clone();

        public void ClearCorners()
        {
            m_Corners = Array.Empty<Vector3>();
            status = NavMeshPathStatus.PathInvalid;
        }

        // Copies as many corners as fit; returns how many.
        public int GetCornersNonAlloc(Vector3[] results)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var point = sourcePosition;
            var terrain = Terrain.Under(sourcePosition.x, sourcePosition.z);
            if (terrain != null)
                point.y = terrain.GetPosition().y + terrain.SampleHeight(sourcePosition);
            float distance = Vector3.Distance(sourcePosition, point);
            if (distance > maxDistance)
            {
                var inf = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                hit = new NavMeshHit { position = inf, normal = Vector3.zero, distance = float.PositiveInfinity, mask = 0, hit = false };
                return false;
            }
            hit = new NavMeshHit { position = point, normal = Vector3.up, distance = distance, mask = 1, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
