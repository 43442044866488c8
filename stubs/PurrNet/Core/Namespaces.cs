// Stands in for PurrNet namespaces that src/ imports with `using` but takes no type from
// (PurrNet.Logging, PurrNet.Packets, PurrNet.Prediction).
namespace PurrNet.Logging
{
    /// <summary>Holds the namespace that generated code and some scripts import.</summary>
    internal static class LoggingNamespace
    {
    }
}

namespace PurrNet.Packets
{
    /// <summary>Holds the namespace that LocationInterestService imports.</summary>
    internal static class PacketsNamespace
    {
    }
}

namespace PurrNet.Prediction
{
    /// <summary>Holds the namespace that one script imports.</summary>
    internal static class PredictionNamespace
    {
    }
}
