// Stands in for UnityEngine.Plane: the plane of points p with Dot(normal, p) + distance = 0. src
// only gets these back from GeometryUtility (camera frustum planes).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        /// <summary>The plane through inPoint facing inNormal (normalized here).</summary>
        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        /// <summary>The plane facing inNormal (normalized here) at signed offset d from the origin.</summary>
        public Plane(Vector3 inNormal, float d)
        {
            _normal = inNormal.normalized;
            _distance = d;
        }

        public Vector3 normal => _normal;

        /// <summary>The plane's signed offset from the origin along the normal.</summary>
        public float distance => _distance;

        /// <summary>Signed distance of point from the plane, positive on the side the normal faces.</summary>
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(_normal, point) + _distance;
    }
}
