// Stands in for DOTween's Tween, Tweener, Sequence, TweenCallback, Ease, LoopType and RotateMode: animations that advance with the player loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        /// <summary>The default: OutQuad for a tweener, Linear for a sequence.</summary>
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart
    }

    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Loops go forth and back.</summary>
        Yoyo,
        /// <summary>Each loop goes on from where the last ended, by the same change.</summary>
        Incremental
    }

    public enum RotateMode
    {
        /// <summary>To the target rotation, the shortest way.</summary>
        Fast,
        /// <summary>The value is added to the start rotation, about the object's own axes.</summary>
        LocalAxisAdd
    }

    /// <summary>
    /// An animation over time. It starts playing when made, advances each frame after scripts'
    /// Update by the frame's time (scaled, or unscaled after SetUpdate(true)), waits its delay,
    /// takes its start values when it begins, and is killed once complete. Inside a sequence it
    /// is driven by the sequence instead.
    /// </summary>
    public abstract class Tween
    {
        internal double Duration;
        internal double DelaySeconds;
        internal Ease EaseType = Ease.Unset;
        internal int Loops = 1;
        internal LoopType LoopKind = LoopType.Restart;
        internal bool IsRelative;
        internal bool IndependentUpdate;
        internal TweenCallback StartCallback;
        internal TweenCallback UpdateCallback;
        internal TweenCallback CompleteCallback;
        internal TweenCallback KillCallback;

        internal Sequence Parent;
        internal bool Killed;
        internal bool Playing = true;
        internal bool Started;
        internal bool Completed;
        internal double DelayElapsed;
        internal double Position;

        /// <summary>The whole length, all loops, without the delay; infinity for endless loops.</summary>
        internal double FullDuration => Loops < 0 ? double.PositiveInfinity : Duration * Math.Max(1, Loops);

        internal abstract Ease DefaultEase { get; }

        /// <summary>Takes the start values (once, when the tween first begins).</summary>
        internal abstract void Begin();

        /// <summary>Shows the tween at a time inside one loop.</summary>
        internal abstract void Render(double loopTime, int loopIndex, bool nestedCallbacks);

        /// <summary>
        /// Moves the tween to a position on its own timeline (delay excluded), firing its
        /// callbacks: OnStart when it begins, OnUpdate after each move, OnComplete at the end.
        /// Nested callbacks (a sequence's inner callbacks and inner tweens') fire only when asked.
        /// </summary>
        internal void AdvanceTo(double position, bool ownCallbacks, bool nestedCallbacks)
        {
            if (Killed || Completed) return;
            if (!Started)
            {
                Started = true;
                Begin();
                if (ownCallbacks) Fire(StartCallback);
                if (Killed || Completed) return;
            }

            double full = FullDuration;
            if (position > full) position = full;
            if (position < 0) position = 0;

            bool done;
            int loopIndex;
            double loopTime;
            if (Duration <= 0)
            {
                // Nothing to wait for: a finite tween ends at once, an endless one shows its end.
                loopIndex = Loops < 0 ? 0 : Math.Max(1, Loops) - 1;
                loopTime = 0;
                done = Loops >= 0;
            }
            else if (position >= full)
            {
                loopIndex = Math.Max(1, Loops) - 1;
                loopTime = Duration;
                done = true;
            }
            else
            {
                double loopsDone = Math.Floor(position / Duration);
                loopIndex = (int)Math.Min(loopsDone, int.MaxValue);
                loopTime = position - loopsDone * Duration;
                done = false;
            }

            Position = position;
            Render(loopTime, loopIndex, nestedCallbacks);
            if (Killed || Completed) return;
            if (ownCallbacks) Fire(UpdateCallback);
            if (Killed || Completed) return;
            if (done)
            {
                Completed = true;
                if (ownCallbacks) Fire(CompleteCallback);
            }
        }

        /// <summary>Stops the tween for good and fires OnKill.</summary>
        internal void KillNow()
        {
            if (Killed) return;
            Killed = true;
            Playing = false;
            OnKilled();
            Fire(KillCallback);
        }

        /// <summary>Runs a callback; one that throws is logged and the tween goes on.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception exception)
            {
                TweenLoop.LogException(exception);
            }
        }

        internal virtual void OnKilled()
        {
        }

        /// <summary>Back to the state before the tween began a loop (used when a sequence restarts).</summary>
        internal virtual void Rewind()
        {
            Completed = false;
            Position = 0;
        }

        /// <summary>Eased progress (0..1, may overshoot) for a time inside one loop.</summary>
        internal float Progress(double loopTime, int loopIndex)
        {
            double t = Duration <= 0 ? 1d : loopTime / Duration;
            if (t > 1d) t = 1d;
            if (LoopKind == LoopType.Yoyo && (loopIndex & 1) == 1) t = 1d - t;
            var ease = EaseType == Ease.Unset ? DefaultEase : EaseType;
            return Easing.Evaluate(ease, (float)t);
        }
    }

    /// <summary>A tween that drives one value.</summary>
    public abstract class Tweener : Tween
    {
        internal override Ease DefaultEase => Ease.OutQuad;

        /// <summary>When the tweened object is destroyed (Unity's == null), the tween is killed.</summary>
        internal Func<bool> TargetGone;

        internal override void Render(double loopTime, int loopIndex, bool nestedCallbacks)
        {
            if (TargetGone != null && TargetGone())
            {
                KillNow();
                return;
            }
            Apply(Progress(loopTime, loopIndex), LoopKind == LoopType.Incremental ? loopIndex : 0);
        }

        /// <summary>Sets the value for an eased progress; incrementalLoops is how many whole changes to add first.</summary>
        internal abstract void Apply(float progress, int incrementalLoops);
    }

    /// <summary>Tweens a value of type T between a start read at the beginning and an end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly T _endValue;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<T, T, T> _add;
        private readonly Func<T, T, T> _subtract;
        private T _from;
        private T _to;

        public ValueTweener(Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _lerp = lerp;
            _add = add;
            _subtract = subtract;
            Duration = Math.Max(0f, duration);
        }

        internal override void Begin()
        {
            _from = _getter();
            _to = IsRelative ? _add(_from, _endValue) : _endValue;
        }

        internal override void Apply(float progress, int incrementalLoops)
        {
            T from = _from;
            T to = _to;
            if (incrementalLoops > 0)
            {
                T change = _subtract(_to, _from);
                for (int i = 0; i < incrementalLoops; i++)
                {
                    from = _add(from, change);
                    to = _add(to, change);
                }
            }
            _setter(_lerp(from, to, progress));
        }
    }

    /// <summary>A timeline of tweens and callbacks, played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public double Start;
            public int Order;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Fired;
        }

        private readonly List<Item> _items = new List<Item>();
        private double _lastTweenStart;
        private int _currentLoop = -1;

        internal override Ease DefaultEase => Ease.Linear;

        internal Sequence()
        {
        }

        internal void AddTween(Tween tween, double start)
        {
            if (tween == null || tween == this || tween.Killed) return;
            DOTween.Detach(tween);
            tween.Parent = this;
            tween.Playing = true;
            // Endless loops cannot sit inside a timeline: such a tween plays once.
            if (tween.Loops < 0) tween.Loops = 1;
            // A delay set on the inner tween shifts it on the timeline.
            start += tween.DelaySeconds;
            tween.DelayElapsed = tween.DelaySeconds;
            _items.Add(new Item { Start = start, Order = _items.Count, Tween = tween });
            _lastTweenStart = start - tween.DelaySeconds;
            Duration = Math.Max(Duration, start + tween.FullDuration);
            SortItems();
        }

        internal void AddCallback(TweenCallback callback, double at)
        {
            if (callback == null) return;
            _items.Add(new Item { Start = at, Order = _items.Count, Callback = callback });
            Duration = Math.Max(Duration, at);
            SortItems();
        }

        internal double End => Duration;

        internal double LastTweenStart => _lastTweenStart;

        internal void ExtendBy(double interval)
        {
            if (interval > 0) Duration += interval;
        }

        private void SortItems()
        {
            _items.Sort((a, b) => a.Start != b.Start ? a.Start.CompareTo(b.Start) : a.Order.CompareTo(b.Order));
        }

        internal override void Begin()
        {
        }

        internal override void Render(double loopTime, int loopIndex, bool nestedCallbacks)
        {
            if (loopIndex != _currentLoop)
            {
                if (_currentLoop >= 0)
                {
                    // A new loop: finish what the last loop left, then start the timeline again.
                    RenderItems(Duration, nestedCallbacks);
                    if (Killed || Completed) return;
                    foreach (var item in _items)
                    {
                        item.Fired = false;
                        item.Tween?.Rewind();
                    }
                }
                _currentLoop = loopIndex;
            }
            double t = loopTime;
            var ease = EaseType == Ease.Unset ? DefaultEase : EaseType;
            if (ease != Ease.Linear && Duration > 0)
            {
                t = Math.Clamp(Progress(loopTime, 0), 0f, 1f) * Duration;
            }
            RenderItems(t, nestedCallbacks);
        }

        private void RenderItems(double time, bool nestedCallbacks)
        {
            // Copied, so callbacks that add to the sequence do not disturb this pass.
            var items = _items.ToArray();
            foreach (var item in items)
            {
                if (Killed || Completed) return;
                if (time < item.Start) break;
                if (item.Callback != null)
                {
                    if (item.Fired) continue;
                    item.Fired = true;
                    if (nestedCallbacks) Fire(item.Callback);
                }
                else if (!item.Tween.Killed && !item.Tween.Completed)
                {
                    item.Tween.AdvanceTo(time - item.Start, nestedCallbacks, nestedCallbacks);
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (var item in _items)
            {
                if (item.Tween != null && !item.Tween.Killed)
                {
                    item.Tween.Killed = true;
                    item.Tween.Playing = false;
                }
            }
        }

        internal override void Rewind()
        {
            base.Rewind();
            _currentLoop = -1;
            foreach (var item in _items)
            {
                item.Fired = false;
                item.Tween?.Rewind();
            }
        }
    }
}
