/*
 * Performance tracing contract in which traces are addressed by name, with start, stop, metric
 * increments and attribute set/remove. Network metrics start from a URL and method, and stop with
 * a URL, response code and size.
 */
namespace NorroVel.FirebasePerfomance.Platforms
{
    public interface IPerformancePlatform
    {
        void SetPerformanceCollectionEnabled(bool enabled);

        void StartTrace(string traceName);

        void StopTrace(string traceName);

        void IncrementMetric(string traceName, string metricName, int incrementBy);

        void SetAttribute(string traceName, string attributeName, string attributeValue);

        void RemoveAttribute(string traceName, string attributeName);

        void StartNetworkMetric(string url, string httpMethod);

        void StopNetworkMetric(string url, int responseCode, long responseSize);
    }
}
