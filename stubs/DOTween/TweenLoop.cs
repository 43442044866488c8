// Stands in for DOTween's link to the Unity player loop: advances tweens once a frame on the engine stand-in's EngineLoop.
using System;
using System.Threading;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Everything the DOTween stand-in asks of the engine, in one place.</summary>
    internal static class TweenLoop
    {
        private static readonly object Gate = new object();
        private static bool _hooked;

        /// <summary>Tweens move after scripts' Update (and the continuations run then), before LateUpdate.</summary>
        public static void EnsureHooked()
        {
            if (Volatile.Read(ref _hooked)) return;
            lock (Gate)
            {
                if (_hooked) return;
                EngineLoop.PreLateUpdate += () => DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
                EngineLoop.Resetting += DOTween.Clear;
                Volatile.Write(ref _hooked, true);
            }
        }

        public static void LogException(Exception exception)
        {
            if (exception != null) Debug.LogException(exception);
        }
    }
}
