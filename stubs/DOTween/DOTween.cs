// Stands in for DOTween's DOTween class: makes sequences and generic tweens, and advances every playing tween once a frame.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> Active = new List<Tween>();
        private static readonly List<Tween> Incoming = new List<Tween>();
        private static readonly object Gate = new object();

        /// <summary>An empty sequence, playing; fill it in the same frame.</summary>
        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Register(sequence);
            return sequence;
        }

        /// <summary>Tweens a float through a getter and setter.</summary>
        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            var tweener = new ValueTweener<float>(getter, setter, endValue, duration,
                (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
            Register(tweener);
            return tweener;
        }

        internal static void Register(Tween tween)
        {
            TweenLoop.EnsureHooked();
            lock (Gate)
            {
                Incoming.Add(tween);
            }
        }

        /// <summary>Takes a tween out of the frame updates (it now belongs to a sequence).</summary>
        internal static void Detach(Tween tween)
        {
            lock (Gate)
            {
                Incoming.Remove(tween);
                Active.Remove(tween);
            }
        }

        /// <summary>One frame: every playing top-level tween moves on by its clock's step.</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            Tween[] batch;
            lock (Gate)
            {
                Active.AddRange(Incoming);
                Incoming.Clear();
                batch = Active.ToArray();
            }
            foreach (var tween in batch)
            {
                if (tween.Killed || tween.Parent != null || !tween.Playing) continue;
                double step = tween.IndependentUpdate ? unscaledDeltaTime : deltaTime;
                if (tween.DelayElapsed < tween.DelaySeconds)
                {
                    tween.DelayElapsed += step;
                    if (tween.DelayElapsed < tween.DelaySeconds) continue;
                    step = tween.DelayElapsed - tween.DelaySeconds;
                }
                try
                {
                    tween.AdvanceTo(tween.Position + step, true, true);
                    if (tween.Completed) tween.KillNow();
                }
                catch (Exception exception)
                {
                    // A tween whose value cannot be set any more (its target failed) is killed.
                    TweenLoop.LogException(exception);
                    tween.KillNow();
                }
            }
            lock (Gate)
            {
                Active.RemoveAll(t => t.Killed || t.Parent != null);
            }
        }

        /// <summary>Forgets every tween (the engine loop was reset).</summary>
        internal static void Clear()
        {
            lock (Gate)
            {
                Active.Clear();
                Incoming.Clear();
            }
        }
    }
}
