// Stands in for UnityEngine.Matrix4x4: a 4x4 transform matrix (row r, column c in mRC), used by
// src to place points with a translation, rotation and scale.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        /// <summary>Scales by s, then rotates by q, then moves by pos.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            // The rotation's columns are the images of the unit axes; each is scaled by s.
            Vector3 cx = q * new Vector3(1f, 0f, 0f) * s.x;
            Vector3 cy = q * new Vector3(0f, 1f, 0f) * s.y;
            Vector3 cz = q * new Vector3(0f, 0f, 1f) * s.z;
            return new Matrix4x4
            {
                m00 = cx.x, m01 = cy.x, m02 = cz.x, m03 = pos.x,
                m10 = cx.y, m11 = cy.y, m12 = cz.y, m13 = pos.y,
                m20 = cx.z, m21 = cy.z, m22 = cz.z, m23 = pos.z,
                m30 = 0f, m31 = 0f, m32 = 0f, m33 = 1f,
            };
        }

        /// <summary>Transforms point by the upper 3x4 part (no projective divide).</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(
            m00 * point.x + m01 * point.y + m02 * point.z + m03,
            m10 * point.x + m11 * point.y + m12 * point.z + m13,
            m20 * point.x + m21 * point.y + m22 * point.z + m23);
    }
}
