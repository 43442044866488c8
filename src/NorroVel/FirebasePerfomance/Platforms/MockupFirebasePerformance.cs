/*
 * In-memory IPerformancePlatform that only tracks which traces are running, recording each start
 * time by trace name; the metric, attribute, network and collection calls have no effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.FirebasePerfomance.Platforms
{
    public class MockupFirebasePerformance : IPerformancePlatform
    {
        private Dictionary<string, float> _tracks = new  Dictionary<string, float>();

        public void SetPerformanceCollectionEnabled(bool enabled)
        {
            
        }

        public void StartTrace(string traceName)
        {
            // A second start under a name that is already running is ignored, so the first start
            // time is kept.
            if (_tracks.ContainsKey(traceName))
            {
                return;
            }

            // Time.realtimeSinceStartup ignores time scale, so recorded times are real seconds
            // since the app started.
            _tracks.Add(traceName, Time.realtimeSinceStartup);
        }

        public void StopTrace(string traceName)
        {
            // Stopping a name that was never started, or was already stopped, is ignored instead
            // of throwing.
            if (!_tracks.ContainsKey(traceName))
            {
                return;
            }

            _tracks.Remove(traceName);
        }

        public void IncrementMetric(string traceName, string metricName, int incrementBy)
        {
            
        }

        public void SetAttribute(string traceName, string attributeName, string attributeValue)
        {
            
        }

        public void RemoveAttribute(string traceName, string attributeName)
        {
            
        }

        public void StartNetworkMetric(string url, string httpMethod)
        {
            
        }

        public void StopNetworkMetric(string url, int responseCode, long responseSize)
        {
            
        }
    }
}
