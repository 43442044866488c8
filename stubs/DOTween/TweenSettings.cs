// Stands in for DOTween's settings, sequence-building and control extension methods (SetEase, OnComplete, Append, Kill, Complete, ...).
using System;

namespace DG.Tweening
{
    /// <summary>Chained settings; each returns the tween it was called on, keeping its type.</summary>
    public static class TweenSetup
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.EaseType = ease;
            return t;
        }

        /// <summary>Loops the tween; -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && !t.Started) t.Loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && !t.Started)
            {
                t.Loops = loops == 0 ? 1 : loops;
                t.LoopKind = loopType;
            }
            return t;
        }

        /// <summary>The end value counts from the start value instead of being absolute.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t != null && !t.Started) t.IsRelative = isRelative;
            return t;
        }

        /// <summary>True runs the tween on unscaled time, unaffected by Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null) t.IndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.Started && t.Parent == null) t.DelaySeconds = Math.Max(0f, delay);
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.StartCallback = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.UpdateCallback = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.CompleteCallback = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.KillCallback = action;
            return t;
        }

        // ---- sequences ----

        /// <summary>Adds the tween after everything so far.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.AddTween(t, s.End);
            return s;
        }

        /// <summary>Adds the tween at the same time as the last tween added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            s?.AddTween(t, s.LastTweenStart);
            return s;
        }

        /// <summary>Adds the tween at the given time.</summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s?.AddTween(t, Math.Max(0f, atPosition));
            return s;
        }

        /// <summary>Adds a wait after everything so far.</summary>
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.ExtendBy(interval);
            return s;
        }

        /// <summary>Adds a callback after everything so far.</summary>
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s?.AddCallback(callback, s.End);
            return s;
        }
    }

    /// <summary>Control calls; safe on null and on tweens already gone.</summary>
    public static class TweenControl
    {
        /// <summary>Stops the tween; with complete, first sends it to its end (firing its callbacks).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.Killed) return;
            if (complete) Complete(t, true);
            t.KillNow();
        }

        /// <summary>
        /// Sends the tween to its end at once; OnComplete fires, and the callbacks inside a
        /// sequence fire too when withCallbacks is set. The tween is then killed. Endless loops
        /// and tweens inside a sequence are left alone.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks = false)
        {
            if (t == null || t.Killed || t.Completed || t.Parent != null || t.Loops < 0) return;
            t.DelayElapsed = t.DelaySeconds;
            t.AdvanceTo(t.FullDuration, true, withCallbacks);
            if (t.Completed) t.KillNow();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.Killed) t.Playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && !t.Killed) t.Playing = false;
            return t;
        }

        /// <summary>True while the tween has not been killed (tweens are killed once complete).</summary>
        public static bool IsActive(this Tween t) => t != null && !t.Killed;

        public static bool IsPlaying(this Tween t) => t != null && !t.Killed && t.Playing && !t.Completed;
    }
}
