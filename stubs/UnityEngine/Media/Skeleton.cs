// TEMP skeleton
namespace UnityEngine
{
    public static class GeometryUtility { }
}
