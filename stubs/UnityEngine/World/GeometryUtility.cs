// Stand-in for UnityEngine.GeometryUtility: the six planes of a camera's view (left, right,
// bottom, top, near, far; normals inward) and the test of a box against planes.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>
        /// Unity derives these planes from the camera's projection and world-to-camera matrices, so
        /// a custom projection matrix changes them. Here only the transform, fieldOfView, aspect,
        /// orthographicSize and clip distances count.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            if (camera == null) throw new ArgumentNullException(nameof(camera));
            var tr = camera.transform;
            var p = tr.position;
            var rot = tr.rotation;
            var f = rot * Vector3.forward;
            var r = rot * Vector3.right;
            var u = rot * Vector3.up;
            var planes = new Plane[6];
            if (camera.orthographic)
            {
                float h = camera.orthographicSize, w = h * camera.aspect;
                planes[0] = new Plane(r, p - r * w);
                planes[1] = new Plane(-r, p + r * w);
                planes[2] = new Plane(u, p - u * h);
                planes[3] = new Plane(-u, p + u * h);
            }
            else
            {
                float t = (float)Math.Tan(camera.fieldOfView * 0.5 * Math.PI / 180.0);
                float k = t * camera.aspect;
                planes[0] = new Plane(Vector3.Cross(u, f - r * k), p);
                planes[1] = new Plane(Vector3.Cross(f + r * k, u), p);
                planes[2] = new Plane(Vector3.Cross(f - u * t, r), p);
                planes[3] = new Plane(Vector3.Cross(r, f + u * t), p);
            }
            planes[4] = new Plane(f, p + f * camera.nearClipPlane);
            planes[5] = new Plane(-f, p + f * camera.farClipPlane);
            return planes;
        }

        // False when the box lies wholly outside one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            if (planes == null) throw new ArgumentNullException(nameof(planes));
            var c = bounds.center;
            var e = bounds.extents;
            foreach (var plane in planes)
            {
                var n = plane.normal;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (Vector3.Dot(n, c) + plane.distance + reach < 0f) return false;
            }
            return true;
        }
    }
}
