/*
 * Contract for a configuration object that supplies a main folder, a saves subfolder and lockit
 * URLs. Its default method builds an Adjust dashboard event-types request URL, using keys from an
 * AdjustKeys asset loaded through Resources.
 */
using System.Collections.Generic;
using NorroVel.Analytics;
using UnityEngine;

namespace NorroVel.DataManager
{
    public interface IScriptablePaths
    {
        public string MainFolder { get; }
        public string SavesSubfolder { get; }
        public string LockitGoogleUrl { get; }
        public List<string> AdditionalLockitGoogleUrlList { get; }

        /// <summary>
        /// Picks the app key by platform code, "gp" or "ios", and requests page number page with 30
        /// entries per page. Any other code yields an empty string.
        /// </summary>
        public string GetAdjustTokensUrl(string platform, int page)
        {
            var keys = Resources.Load<AdjustKeys>("AdjustKeys");

            if (platform == "gp")
                return
                    $"https://api.adjust.com/dashboard/api/apps/{keys.GooglePlayKey}/event_types?include_archived=false&page={page}&per=30";
            if (platform == "ios")
                return
                    $"https://api.adjust.com/dashboard/api/apps/{keys.IosKey}/event_types?include_archived=false&page={page}&per=30";

            return "";
        }
    }
}
