// Stand-in for UnityEngine's immediate-mode GUI types that src/ names: the system clipboard kept in
// memory, and a style that only holds its values (nothing is drawn).
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public class GUIStyle
    {
    }
}
