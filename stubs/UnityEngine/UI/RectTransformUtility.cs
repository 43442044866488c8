// Stand-in for UnityEngine.RectTransformUtility: screen points against RectTransforms. A screen
// point is taken as a line along z through (x, y) in world space, which is where a root
// screen-space canvas lays itself (see Canvas), and met with the rectangle's plane.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        // True when the screen point falls inside the rectangle.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
            => rect != null && rect.ContainsScreenPoint(screenPoint);

        // The screen point in the rectangle's local space (false when the rectangle's plane is
        // edge-on to the screen).
        internal static bool ScreenPointToLocal(RectTransform rect, Vector2 screenPoint, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            var origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            return LineToLocal(rect, origin, Vector3.forward, out localPoint);
        }

        // Where a line meets the rectangle's plane, in its local space.
        internal static bool LineToLocal(RectTransform rect, Vector3 origin, Vector3 direction, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var normal = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            var world = origin + direction * t;
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
