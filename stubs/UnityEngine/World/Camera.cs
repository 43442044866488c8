// Stand-in for UnityEngine.Camera: no picture is drawn, but the projection is real: a pinhole
// camera at the transform's position looking along its forward, with a vertical field of view
// (or an orthographic half-height), the whole Screen as its viewport. Screen points are pixels
// from the bottom left; their z is the distance along the camera's forward. `main` is the first
// enabled camera on an active object tagged "MainCamera".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        internal float m_FieldOfView = 60f;
        internal float m_NearClipPlane = 0.3f;
        internal float m_FarClipPlane = 1000f;
        internal bool m_Orthographic;
        internal float m_OrthographicSize = 5f;
        internal float m_Depth;
        internal int m_CullingMask = -1;
        // 0 = follow the screen's shape.
        internal float m_Aspect;

        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled)
                    if (!c.m_Destroyed && c.m_GameObject != null && c.m_GameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }

        public int pixelWidth => Math.Max(1, Screen.width);
        public int pixelHeight => Math.Max(1, Screen.height);

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight;
            set => m_Aspect = value;
        }

        // ---- projection ----------------------------------------------------------------------

        float TanHalfFov => (float)Math.Tan(m_FieldOfView * 0.5 * Math.PI / 180.0);

        // Camera space (x right, y up, z forward) to viewport (0..1, z = depth).
        Vector3 CameraToViewport(Vector3 c)
        {
            float x, y;
            if (m_Orthographic)
            {
                float h = m_OrthographicSize, w = h * aspect;
                x = c.x / w;
                y = c.y / h;
            }
            else
            {
                float t = TanHalfFov;
                float z = Math.Abs(c.z) < 1e-7f ? 1e-7f : c.z;
                x = c.x / (z * t * aspect);
                y = c.y / (z * t);
            }
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, c.z);
        }

        // Viewport (0..1, z = depth) to camera space.
        Vector3 ViewportToCamera(Vector3 v)
        {
            float x = v.x * 2f - 1f, y = v.y * 2f - 1f;
            if (m_Orthographic)
            {
                float h = m_OrthographicSize, w = h * aspect;
                return new Vector3(x * w, y * h, v.z);
            }
            float t = TanHalfFov;
            return new Vector3(x * v.z * t * aspect, y * v.z * t, v.z);
        }

        Vector3 WorldToCamera(Vector3 p)
        {
            var tr = transform;
            return Quaternion.Inverse(tr.rotation) * (p - tr.position);
        }

        Vector3 CameraToWorld(Vector3 c)
        {
            var tr = transform;
            return tr.position + tr.rotation * c;
        }

        public Vector3 WorldToViewportPoint(Vector3 position) => CameraToViewport(WorldToCamera(position));

        public Vector3 ViewportToWorldPoint(Vector3 position) => CameraToWorld(ViewportToCamera(position));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
            => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        // The ray from the near plane through the screen point (z ignored).
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f));

        Ray ViewportPointToRay(Vector3 pos)
        {
            var near = ViewportToCamera(new Vector3(pos.x, pos.y, m_NearClipPlane));
            Vector3 dir = m_Orthographic ? Vector3.forward : ViewportToCamera(new Vector3(pos.x, pos.y, 1f));
            var tr = transform;
            return new Ray(CameraToWorld(near), tr.rotation * dir);
        }

        // ---- registry ------------------------------------------------------------------------

        internal override void OnComponentEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        internal override void OnComponentDisable() => s_Enabled.Remove(this);
    }
}
