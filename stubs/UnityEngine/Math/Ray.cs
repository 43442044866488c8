// Stands in for UnityEngine.Ray: a half-line from origin along a unit direction.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        /// <summary>The direction is stored normalized.</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin => _origin;

        public Vector3 direction => _direction;

        public override string ToString() => "Origin: " + _origin + ", Dir: " + _direction;
    }
}
