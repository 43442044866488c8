/*
 * Empty marker PropertyAttribute that carries no data of its own.
 */
using UnityEngine;

public sealed class ReadOnlyInInspectorAttribute : PropertyAttribute
{
}
