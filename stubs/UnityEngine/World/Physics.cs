// Stand-in for UnityEngine.Physics: ray, sphere-cast and overlap queries answered from the
// enabled colliders' world shapes (see PhysicsGeometry) and the layer mask; trigger colliders
// count unless the query (or queriesHitTriggers) leaves them out. A ray or sphere starting inside
// a collider does not hit it, as in Unity. Hits come nearest first. Nothing is simulated:
// `gravity` is kept for the code that reads it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool queriesHitTriggers { get; set; } = true;

        // ---- rays ----------------------------------------------------------------------------

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        /// <summary>
        /// Unity returns RaycastAll hits in no guaranteed order, but this stub sorts them by
        /// distance. Code that relies on nearest-first order works here but need not work in Unity.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        // Fills `results` with the nearest hits (as many as fit); returns how many.
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

        /// <summary>
        /// When more hits exist than `results` can hold, Unity keeps an arbitrary subset in no set
        /// order. This stub always keeps the nearest ones, sorted by distance.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        // ---- sphere casts --------------------------------------------------------------------

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(origin, direction, Math.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(ray.origin, ray.direction, Math.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        // ---- overlaps ------------------------------------------------------------------------

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlapping(position, radius, layerMask, queryTriggerInteraction).ToArray();

        // Fills `results` with the colliders touching the sphere (as many as fit); returns how many.
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            var found = Overlapping(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // Whether the two colliders, placed at the given poses, overlap; if so the direction and
        // distance that move A out of B.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (colliderA == null || colliderB == null) return false;
            var a = colliderA.ShapeAt(positionA, rotationA, colliderA.transform.lossyScale);
            var b = colliderB.ShapeAt(positionB, rotationB, colliderB.transform.lossyScale);
            if (!PhysicsGeometry.Overlap(a, b, out direction, out distance)) return false;
            return distance > 0f;
        }

        // ---- collision rules -----------------------------------------------------------------

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => PhysicsWorld.IgnoreLayers(layer1, layer2, ignore);

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => PhysicsWorld.LayersIgnored(layer1, layer2);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) => PhysicsWorld.IgnorePair(collider1, collider2, ignore);

        // ---- engine side ---------------------------------------------------------------------

        static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction qti)
        {
            if ((layerMask & (1 << c.m_GameObject.layer)) == 0) return false;
            if (!c.m_IsTrigger) return true;
            return qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        // Every hit of a ray (radius 0) or sphere cast, nearest first.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-9f || float.IsNaN(len)) return hits;
            var dir = direction / len;
            if (maxDistance < 0f) return hits;
            foreach (var c in PhysicsWorld.Current)
            {
                if (!Accepts(c, layerMask, qti)) continue;
                var shape = c.WorldShape(out var box);
                if (!RayMeetsBox(box, origin, dir, maxDistance, radius)) continue;
                if (!PhysicsGeometry.Raycast(shape, origin, dir, maxDistance, radius, out float d, out var n)) continue;
                var center = origin + dir * d;
                var point = radius > 0f ? PhysicsGeometry.ClosestPoint(shape, center) : center;
                if (radius > 0f)
                {
                    var away = center - point;
                    if (away.sqrMagnitude > 1e-12f) n = away.normalized;
                }
                hits.Add(new RaycastHit { point = point, normal = n, distance = d, collider = c });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // Quick rejection: whether the ray (grown by radius) can meet the box at all.
        static bool RayMeetsBox(in Bounds box, Vector3 o, Vector3 d, float maxDistance, float radius)
        {
            Vector3 lo = box.min, hi = box.max;
            float tmin = 0f, tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float a = (i == 0 ? lo.x : i == 1 ? lo.y : lo.z) - radius;
                float b = (i == 0 ? hi.x : i == 1 ? hi.y : hi.z) + radius;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < a || oi > b) return false;
                    continue;
                }
                float t1 = (a - oi) / di, t2 = (b - oi) / di;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            return true;
        }

        static bool Nearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction qti, out RaycastHit hit)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, qti);
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            if (results == null) throw new ArgumentNullException(nameof(results));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static List<Collider> Overlapping(Vector3 position, float radius, int layerMask, QueryTriggerInteraction qti)
        {
            var found = new List<Collider>();
            var sphere = PhysicsShape.Sphere(position, Math.Max(0f, radius));
            float r = sphere.Radius;
            foreach (var c in PhysicsWorld.Current)
            {
                if (!Accepts(c, layerMask, qti)) continue;
                var shape = c.WorldShape(out var box);
                Vector3 lo = box.min, hi = box.max;
                if (position.x + r < lo.x || position.x - r > hi.x || position.y + r < lo.y || position.y - r > hi.y
                    || position.z + r < lo.z || position.z - r > hi.z) continue;
                var p = PhysicsGeometry.ClosestPoint(shape, position);
                if ((p - position).sqrMagnitude <= sphere.Radius * sphere.Radius) found.Add(c);
            }
            return found;
        }
    }
}
