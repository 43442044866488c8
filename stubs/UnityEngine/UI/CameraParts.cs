// Stand-in for the Camera-typed members of UnityEngine.Canvas (worldCamera) and
// UnityEngine.EventSystems.PointerEventData (pressEventCamera): held values only.
namespace UnityEngine
{
    public sealed partial class Canvas
    {
        [SerializeField] Camera m_Camera;

        // The camera a ScreenSpaceCamera or WorldSpace canvas is seen through.
        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public partial class PointerEventData
    {
        // The camera of the canvas the press happened on (null for an overlay canvas).
        public Camera pressEventCamera { get; set; }
    }
}
