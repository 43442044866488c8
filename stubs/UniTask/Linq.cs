// Stands in for the namespace Cysharp.Threading.Tasks.Linq, which src imports but uses nothing from.
namespace Cysharp.Threading.Tasks.Linq
{
    /// <summary>Keeps the namespace in existence for the files that import it; nothing is called from it.</summary>
    internal static class NamespaceAnchor
    {
    }
}
