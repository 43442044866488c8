/*
 * Static facade for performance tracing in which every call is passed unchanged to one
 * IPerformancePlatform, set here to MockupFirebasePerformance. Traces and their metrics and
 * attributes are addressed by trace name, so a StartTrace should be matched by a StopTrace with
 * the same name. Network metrics are matched by URL between StartNetworkMetric and
 * StopNetworkMetric.
 */
using NorroVel.FirebasePerfomance.Platforms;

namespace NorroVel.FirebasePerfomance
{
    public static class Performance
    {
        /// <summary>
        /// Created by the field initializer when the class is first used, and nothing in this class
        /// replaces it.
        /// </summary>
        private static IPerformancePlatform _platform = new MockupFirebasePerformance();

        public static void SetPerformanceCollectionEnabled(bool enabled)
        {
            _platform.SetPerformanceCollectionEnabled(enabled);
        }

        public static void StartTrace(string traceName)
        {
            _platform.StartTrace(traceName);
        }

        public static void StopTrace(string traceName)
        {
            _platform.StopTrace(traceName);
        }

        public static void IncrementMetric(string traceName, string metricName, int incrementBy)
        {
            _platform.IncrementMetric(traceName, metricName, incrementBy);
        }

        public static void SetAttribute(string traceName, string attributeName, string attributeValue)
        {
            _platform.SetAttribute(traceName, attributeName, attributeValue);
        }

        public static void RemoveAttribute(string traceName, string attributeName)
        {
            _platform.RemoveAttribute(traceName, attributeName);
        }

        public static void StartNetworkMetric(string url, string httpMethod)
        {
            _platform.StartNetworkMetric(url, httpMethod);
        }

        public static void StopNetworkMetric(string url, int responseCode, long responseSize)
        {
            _platform.StopNetworkMetric(url, responseCode, responseSize);
        }
    }
}
