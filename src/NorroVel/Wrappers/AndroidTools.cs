/*
 * Gets Unity's current Android activity through JNI from the UnityPlayer class the first time it
 * is needed, and caches that Java object for later calls.
 */
using UnityEngine;

namespace NorroVel.Wrappers
{
    public static class AndroidTools
    {
        private static AndroidJavaObject _activity;

        public static AndroidJavaObject Activity
        {
            get
            {
                if (_activity == null)
                {
                    _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                       .GetStatic<AndroidJavaObject>("currentActivity");
                }

                return _activity;
            }
        }
    }
}
