/*
 * Kinds of spline path: a quadratic curve or a straight line.
 */
using UnityEngine;

namespace SplineAS
{
    public enum SplineType
    {
        Quadratic,
        Line
    }
}
