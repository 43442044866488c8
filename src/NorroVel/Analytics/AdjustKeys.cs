using UnityEngine;

namespace NorroVel.Analytics
{
    /// <summary>
    /// Asset loaded by AdjustAnalyticsPlatform through Resources.Load("AdjustKeys").
    /// </summary>
    [CreateAssetMenu(fileName = "AdjustKeys", menuName = "3rdNorroVel/Modules/AdjustKeys", order = 0)]
    public class AdjustKeys : ScriptableObject
    {
        /// <summary>
        /// One key per store platform.
        /// </summary>
        public string GooglePlayKey;
        public string IosKey;
        public string HuaweiKey;
    }
}
