// Stands in for PurrNet namespaces that generated code names in `using` lines (PurrNet.CodeGen, PurrNet.Codegen, PurrNet.Pooling) but takes no type from.
namespace PurrNet.CodeGen
{
    /// <summary>Holds the namespace that weaver-generated serializers import.</summary>
    internal static class CodeGenNamespace
    {
    }
}

namespace PurrNet.Codegen
{
    /// <summary>Holds the namespace (lower-case g spelling) that generated manifests import.</summary>
    internal static class CodegenNamespace
    {
    }
}

namespace PurrNet.Pooling
{
    /// <summary>Holds the namespace that generated serializers import; the packer pool is <see cref="PurrNet.Packing.BitPackerPool"/>.</summary>
    internal static class PoolingNamespace
    {
    }
}
