using System;

namespace NorroVel.Ads
{
    /// <summary>
    /// Holder pairing a reward callback with a close callback.
    /// </summary>
    public class CallbacksData
    {
        public Action RewardedCallback;
        public Action CloseCallback; 
    }
}
