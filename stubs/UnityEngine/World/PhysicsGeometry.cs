// Stand-in for the physics engine's narrow phase (no Unity counterpart by this name): the world
// shape of a collider (a capsule - a sphere being a capsule of zero length - or an oriented box)
// and the geometric queries the Physics stand-in answers from it: closest points, ray and sphere
// casts, and overlap with a penetration direction and depth.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Describes a collider's world shape and answers the geometry the physics queries need. A
    /// PhysicsShape is either a capsule (segment A-B plus Radius; a sphere when A equals B) or an
    /// oriented box (Center, Rotation and a non-negative Half), and its Bounds gives the world
    /// axis-aligned box used to cull pairs cheaply. PhysicsGeometry does closest points,
    /// containment and rays; a sphere cast is a ray against the shape grown by the cast radius.
    /// Overlap chooses capsule-capsule, capsule-box or box-box by shape kind and gives the push
    /// that moves the first shape out of the second. Shapes are plain values, and the calls share
    /// no state.
    /// </summary>
    internal struct PhysicsShape
    {
        public bool IsBox;
        // Capsule: segment A-B and radius (A == B for a sphere).
        public Vector3 A, B;
        public float Radius;
        // Box: centre, rotation and half-size.
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Half;

        public static PhysicsShape Sphere(Vector3 c, float r) => new PhysicsShape { A = c, B = c, Radius = r, Center = c, Rotation = Quaternion.identity };

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float r)
            => new PhysicsShape { A = a, B = b, Radius = r, Center = (a + b) * 0.5f, Rotation = Quaternion.identity };

        public static PhysicsShape Box(Vector3 c, Quaternion rot, Vector3 half)
            => new PhysicsShape { IsBox = true, Center = c, Rotation = rot, Half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z)) };

        public Bounds Bounds
        {
            get
            {
                if (!IsBox)
                {
                    var min = new Vector3(Math.Min(A.x, B.x), Math.Min(A.y, B.y), Math.Min(A.z, B.z));
                    var max = new Vector3(Math.Max(A.x, B.x), Math.Max(A.y, B.y), Math.Max(A.z, B.z));
                    var r = new Vector3(Radius, Radius, Radius);
                    return new Bounds((min + max) * 0.5f, max - min + 2f * r);
                }
                var ax = Rotation * new Vector3(Half.x, 0f, 0f);
                var ay = Rotation * new Vector3(0f, Half.y, 0f);
                var az = Rotation * new Vector3(0f, 0f, Half.z);
                var ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(Center, ext * 2f);
            }
        }

        public Vector3 ToLocal(Vector3 world) => Quaternion.Inverse(Rotation) * (world - Center);
        public Vector3 ToWorld(Vector3 local) => Center + Rotation * local;
    }

    internal static class PhysicsGeometry
    {
        const float Eps = 1e-6f;

        // ---- closest points ------------------------------------------------------------------

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < Eps) return a;
            float t = Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        static Vector3 ClampToBox(Vector3 local, Vector3 half)
            => new Vector3(Clamp(local.x, -half.x, half.x), Clamp(local.y, -half.y, half.y), Clamp(local.z, -half.z, half.z));

        // The point of the shape nearest to p (p itself when inside).
        public static Vector3 ClosestPoint(in PhysicsShape s, Vector3 p)
        {
            if (s.IsBox) return s.ToWorld(ClampToBox(s.ToLocal(p), s.Half));
            var c = ClosestOnSegment(s.A, s.B, p);
            var d = p - c;
            float len = d.magnitude;
            if (len <= s.Radius) return p;
            return c + d * (s.Radius / len);
        }

        public static bool Contains(in PhysicsShape s, Vector3 p)
        {
            if (s.IsBox)
            {
                var l = s.ToLocal(p);
                return Math.Abs(l.x) <= s.Half.x && Math.Abs(l.y) <= s.Half.y && Math.Abs(l.z) <= s.Half.z;
            }
            return (p - ClosestOnSegment(s.A, s.B, p)).sqrMagnitude <= s.Radius * s.Radius;
        }

        static float DistanceToBox(in PhysicsShape box, Vector3 p)
        {
            var l = box.ToLocal(p);
            return (l - ClampToBox(l, box.Half)).magnitude;
        }

        // Closest points between segments p1-q1 and p2-q2.
        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= Eps && e <= Eps) { c1 = p1; c2 = p2; return; }
            if (a <= Eps)
            {
                s = 0f;
                t = Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Eps)
                {
                    t = 0f;
                    s = Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > Eps ? Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // ---- rays ----------------------------------------------------------------------------

        // A ray (unit direction) against the shape, inflated by `inflate` (for sphere casts). A ray
        // starting inside reports nothing, as in Unity. Returns the entry distance and normal.
        public static bool Raycast(in PhysicsShape s, Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (s.IsBox) return RayBox(s, origin, dir, maxDistance, inflate, out distance, out normal);
            float r = s.Radius + inflate;
            if ((origin - ClosestOnSegment(s.A, s.B, origin)).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            Vector3 bestN = Vector3.zero;
            var ba = s.B - s.A;
            var oa = origin - s.A;
            float baba = Vector3.Dot(ba, ba);
            if (baba > Eps)
            {
                float bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
                float qa = baba - bard * bard;
                float qb = baba * rdoa - baoa * bard;
                float qc = baba * oaoa - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (qa > Eps && h >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba)
                    {
                        best = t;
                        var p = origin + dir * t;
                        bestN = (p - (s.A + ba * (y / baba))).normalized;
                    }
                }
            }
            if (RaySphere(s.A, r, origin, dir, out float ta) && ta < best) { best = ta; bestN = (origin + dir * ta - s.A).normalized; }
            if (baba > Eps && RaySphere(s.B, r, origin, dir, out float tb) && tb < best) { best = tb; bestN = (origin + dir * tb - s.B).normalized; }
            if (best > maxDistance) return false;
            distance = best;
            normal = bestN;
            return true;
        }

        static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float t)
        {
            t = 0f;
            var m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        // Slab test in the box's space; a sphere cast uses the box grown by the radius (corners
        // count as square, a slight over-estimate).
        static bool RayBox(in PhysicsShape s, Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var inv = Quaternion.Inverse(s.Rotation);
            var o = inv * (origin - s.Center);
            var d = inv * dir;
            var half = s.Half + new Vector3(inflate, inflate, inflate);
            if (Math.Abs(o.x) <= half.x && Math.Abs(o.y) <= half.y && Math.Abs(o.z) <= half.z) return false;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float sgn = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; sgn = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = sgn; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDistance) return false;
            distance = tmin;
            var n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = s.Rotation * n;
            return true;
        }

        // ---- overlap -------------------------------------------------------------------------

        // Whether the shapes overlap; if so, the direction to move `a` out of `b` and how far.
        public static bool Overlap(in PhysicsShape a, in PhysicsShape b, out Vector3 direction, out float depth)
        {
            if (!a.IsBox && !b.IsBox) return CapsuleCapsule(a, b, out direction, out depth);
            if (!a.IsBox) return CapsuleBox(a, b, out direction, out depth);
            if (!b.IsBox)
            {
                bool hit = CapsuleBox(b, a, out direction, out depth);
                direction = -direction;
                return hit;
            }
            return BoxBox(a, b, out direction, out depth);
        }

        static bool CapsuleCapsule(in PhysicsShape a, in PhysicsShape b, out Vector3 direction, out float depth)
        {
            ClosestSegmentSegment(a.A, a.B, b.A, b.B, out var ca, out var cb);
            var d = ca - cb;
            float dist = d.magnitude;
            float r = a.Radius + b.Radius;
            direction = Vector3.zero;
            depth = 0f;
            if (dist >= r) return false;
            direction = dist > Eps ? d / dist : Vector3.up;
            depth = r - dist;
            return depth > 0f;
        }

        // Capsule against box: the segment point nearest the box (the distance along the segment
        // is convex, so a ternary search finds it); when the segment itself enters the box, the
        // shortest push along one of the box's axes that takes the whole capsule out.
        static bool CapsuleBox(in PhysicsShape cap, in PhysicsShape box, out Vector3 direction, out float depth)
        {
            direction = Vector3.zero;
            depth = 0f;
            float lo = 0f, hi = 1f;
            var ab = cap.B - cap.A;
            if (ab.sqrMagnitude > Eps)
            {
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (DistanceToBox(box, cap.A + ab * m1) <= DistanceToBox(box, cap.A + ab * m2)) hi = m2;
                    else lo = m1;
                }
            }
            var p = cap.A + ab * ((lo + hi) * 0.5f);
            var local = box.ToLocal(p);
            var q = ClampToBox(local, box.Half);
            var diff = local - q;
            float dist = diff.magnitude;
            if (dist > Eps)
            {
                if (dist >= cap.Radius) return false;
                direction = box.Rotation * (diff / dist);
                depth = cap.Radius - dist;
                return true;
            }
            var la = box.ToLocal(cap.A);
            var lb = box.ToLocal(cap.B);
            float best = float.PositiveInfinity;
            Vector3 bestDir = Vector3.up;
            for (int axis = 0; axis < 3; axis++)
            {
                float h = axis == 0 ? box.Half.x : axis == 1 ? box.Half.y : box.Half.z;
                float va = axis == 0 ? la.x : axis == 1 ? la.y : la.z;
                float vb = axis == 0 ? lb.x : axis == 1 ? lb.y : lb.z;
                for (int sgn = -1; sgn <= 1; sgn += 2)
                {
                    float push = h + cap.Radius - Math.Min(sgn * va, sgn * vb);
                    if (push < best)
                    {
                        best = push;
                        bestDir = axis == 0 ? new Vector3(sgn, 0f, 0f) : axis == 1 ? new Vector3(0f, sgn, 0f) : new Vector3(0f, 0f, sgn);
                    }
                }
            }
            direction = box.Rotation * bestDir;
            depth = best;
            return true;
        }

        // Separating-axis test over the 15 axes of two boxes; the axis of least overlap gives
        // the push.
        static bool BoxBox(in PhysicsShape a, in PhysicsShape b, out Vector3 direction, out float depth)
        {
            direction = Vector3.zero;
            depth = 0f;
            Vector3[] axA = { a.Rotation * Vector3.right, a.Rotation * Vector3.up, a.Rotation * Vector3.forward };
            Vector3[] axB = { b.Rotation * Vector3.right, b.Rotation * Vector3.up, b.Rotation * Vector3.forward };
            float[] ha = { a.Half.x, a.Half.y, a.Half.z };
            float[] hb = { b.Half.x, b.Half.y, b.Half.z };
            var t = a.Center - b.Center;
            float best = float.PositiveInfinity;
            Vector3 bestAxis = Vector3.up;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis;
                if (i < 3) axis = axA[i];
                else if (i < 6) axis = axB[i - 3];
                else axis = Vector3.Cross(axA[(i - 6) / 3], axB[(i - 6) % 3]);
                float len = axis.magnitude;
                if (len < 1e-5f) continue;
                axis /= len;
                float ra = 0f, rb = 0f;
                for (int k = 0; k < 3; k++)
                {
                    ra += ha[k] * Math.Abs(Vector3.Dot(axA[k], axis));
                    rb += hb[k] * Math.Abs(Vector3.Dot(axB[k], axis));
                }
                float dist = Vector3.Dot(t, axis);
                float overlap = ra + rb - Math.Abs(dist);
                if (overlap <= 0f) return false;
                if (overlap < best)
                {
                    best = overlap;
                    bestAxis = dist >= 0f ? axis : -axis;
                }
            }
            direction = bestAxis;
            depth = best;
            return true;
        }

        static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    }
}
