// Stand-in for UnityEngine.RectTransformUtility (the part that takes a Camera): a rectangle in a
// screen-space canvas maps screen points directly (the canvas lies over the screen, see Canvas),
// whatever camera is passed; in a world-space canvas the camera's ray through the point is used,
// or a line along z when no camera is given.
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            var canvas = Canvas.NearestTo(rect);
            bool screenSpace = canvas != null && canvas.RootCanvas.IsScreenSpace;
            if (cam == null || screenSpace)
                return ScreenPointToLocal(rect, screenPoint, out localPoint);
            var ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            return LineToLocal(rect, ray.origin, ray.direction, out localPoint);
        }
    }
}
