// Stand-in for UnityEngine's rendering switches that src sets: QualitySettings.vSyncCount,
// Rendering.OnDemandRendering.renderFrameInterval, StaticBatchingUtility.Combine and the Gizmos
// drawing calls. They keep their values or do nothing; nothing is drawn.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class StaticBatchingUtility
    {
        // Static batching only changes how meshes are drawn: nothing to do.
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    // Editor-only drawing; calls from OnDrawGizmos keep the colour and draw nothing.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public static class OnDemandRendering
    {
        static int s_RenderFrameInterval = 1;

        public static int renderFrameInterval
        {
            get => s_RenderFrameInterval;
            set => s_RenderFrameInterval = value < 1 ? 1 : value;
        }
    }
}
