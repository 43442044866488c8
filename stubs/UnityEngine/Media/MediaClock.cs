// Stand-in for the part of Unity's player loop that advances animators and audio sources (no
// Unity counterpart by this name): once a frame, after Update and before LateUpdate, every
// playing source and enabled animator moves on by the frame's time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal interface IMediaTicker
    {
        // Advances by the frame; returns false to be dropped from the clock.
        bool Tick();
    }

    internal static class MediaClock
    {
        static readonly List<IMediaTicker> s_Tickers = new List<IMediaTicker>();
        static readonly HashSet<IMediaTicker> s_Known = new HashSet<IMediaTicker>(ReferenceEqualityComparer.Instance);
        static bool s_Hooked;

        public static void Add(IMediaTicker ticker)
        {
            if (ticker == null) return;
            if (!s_Hooked)
            {
                s_Hooked = true;
                EngineLoop.PreLateUpdate += Run;
                EngineLoop.Resetting += Clear;
            }
            if (s_Known.Add(ticker)) s_Tickers.Add(ticker);
        }

        static void Run()
        {
            if (s_Tickers.Count == 0) return;
            foreach (var ticker in s_Tickers.ToArray())
            {
                bool keep;
                try { keep = ticker.Tick(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep)
                {
                    s_Known.Remove(ticker);
                    s_Tickers.Remove(ticker);
                }
            }
        }

        static void Clear()
        {
            s_Tickers.Clear();
            s_Known.Clear();
        }
    }
}
