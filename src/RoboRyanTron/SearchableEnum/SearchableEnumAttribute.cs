/*
 * A Unity property attribute for fields only, with no members, that serves purely as a marker.
 */
namespace RoboRyanTron.SearchableEnum
{
    using System;
    using UnityEngine;

    [AttributeUsage(AttributeTargets.Field)]
    public class SearchableEnumAttribute : PropertyAttribute { }
}
