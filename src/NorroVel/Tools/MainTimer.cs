/*
 * Provides a lazily created, scene-persistent timer that fires static events every second and
 * every quarter second, in game time and in unscaled time, plus an every-frame tick. It also runs
 * one-shot callbacks, either after a countdown (keyed waiters) or once a wall-clock DateTime has
 * passed (keyed subscriptions). All state is static, and each Update advances all of it in one
 * pass. Adding a handler or scheduling a call runs Exists first, so the first use builds the
 * GameObject that drives Update.
 */
using System;
using System.Collections.Generic;
using NorroVel.Tools.Extensions;
using PurrNet;
using UnityEngine;

namespace NorroVel.Tools
{
    public class MainTimer : MonoBehaviour
    {
        private static MainTimer _instance;
        
        public const string WAITER_START_INTER = "inter_start";
        public const string WAITER_INTERNET_CHECKER = "internet_checker";
        public const string WAITER_PURCHASE = "purchase_waiter";

        /// <summary>
        /// Each counter holds the seconds left until its next event. The scaled one-second counter
        /// is primed to 1 on creation, while the other three start at 0, so they fire on the first
        /// Update.
        /// </summary>
        private float _timerOneSecond;
        private float _timerRealOneSecond;
        private float _timerQuoterSecond;
        private float _timerRealQuoterSecond;
        private static event Action _everySecondTime;
        /// <summary>
        /// Only the add accessor calls Exists, so subscribing creates the timer; removing a handler
        /// works even when no instance exists.
        /// </summary>
        public static event Action EverySecondTime
        {
            add
            {
                Exists();
                _everySecondTime += value;
            }
            remove { _everySecondTime -= value; }
        }

        private static event Action _everyRealtimeSecondTime;
        public static event Action EveryRealtimeSecondTime
        {
            add
            {
                Exists();
                _everyRealtimeSecondTime += value;
            }
            remove { _everyRealtimeSecondTime -= value; }
        }

        private static event Action _everyQuoterSecondTime;
        public static event Action EveryQuoterSecondTime
        {
            add
            {
                Exists();
                _everyQuoterSecondTime += value;
            }
            remove { _everyQuoterSecondTime -= value; }
        }

        private static event Action _everyRealtimeQuoterSecondTime;
        public static event Action EveryRealtimeQuoterSecondTime
        {
            add
            {
                Exists();
                _everyRealtimeQuoterSecondTime += value;
            }
            remove { _everyRealtimeQuoterSecondTime -= value; }
        }

        private static event Action _onTick;

        public static event Action OnTick
        {
            add
            {
                Exists();
                _onTick += value;
            }
            remove { _onTick -= value; }
        }

        /// <summary>
        /// Date-based one-shot calls. Subscribe removes any entry with the same Id before adding,
        /// so each Id appears at most once.
        /// </summary>
        private static List<TimeCall> _subscribes = new List<TimeCall>();

        private static void ReInitialize()
        {
            if (_instance == null)
            {
                _instance = new GameObject("MainTimer").AddComponent<MainTimer>();
                // UnityProxy is called to keep the timer object alive across scene loads; Unity's
                // null check on _instance also treats a destroyed object as missing, so a new one
                // is built.
                UnityProxy.DontDestroyOnLoad(_instance.gameObject);
                _instance._timerOneSecond = 1;
            }
        }
        
        /// <summary>
        /// Always returns true; callers use it for the side effect of making sure the driving
        /// instance exists.
        /// </summary>
        public static bool Exists()
        {
            if (_instance == null)
            {
                ReInitialize();
            }

            return true;
        }

        public void Update()
        {
            var delta = Time.deltaTime;
            var unscaledDelta = Time.unscaledDeltaTime;
            
            // Subscription times are compared with DateTime.Now, the local clock; DateTime
            // comparison uses ticks alone and ignores Kind.
            var currentTime = DateTime.Now;
            
            _timerOneSecond -= delta;
            // The loop catches up on long frames: with 0.3 left and a 2.5 second frame, the
            // counter goes -2.2, -1.2, -0.2, then 0.8, firing the event three times.
            while (_timerOneSecond < 0)
            {
                _timerOneSecond ++;
                _everySecondTime?.Invoke();
            }

            _timerRealOneSecond -= unscaledDelta;
            while (_timerRealOneSecond < 0)
            {
                _timerRealOneSecond ++;
                _everyRealtimeSecondTime?.Invoke();
            }

            _timerQuoterSecond -= delta;
            // Same catch-up for quarters: 0.1 left and a 0.6 frame gives -0.5, then -0.25 (fire),
            // then 0 (fire), so two events, since 0 is not below zero.
            while (_timerQuoterSecond < 0)
            {
                _timerQuoterSecond += 0.25f;
                _everyQuoterSecondTime?.Invoke();
            }
            
            // Unscaled delta keeps the realtime events running while Time.timeScale is 0.
            _timerRealQuoterSecond -= Time.unscaledDeltaTime;
            while (_timerRealQuoterSecond < 0)
            {
                _timerRealQuoterSecond += 0.25f;
                _everyRealtimeQuoterSecondTime?.Invoke();
            }

            _onTick?.Invoke();
            
            for (int i = 0; i < _subscribes.Count; i++)
            {
                // An entry is due once its CallTime is strictly earlier than now. The callback is
                // copied out before Unsubscribe removes the entry and is invoked afterwards, so it
                // can schedule the same key again.
                if (_subscribes[i].CallTime < currentTime)
                {
                    var tempAction = _subscribes[i].Call;
                    Unsubscribe(_subscribes[i].Id);
                    tempAction?.Invoke();
                }
            }

            if (_waitCalls.Count > 0)
            {
                // Keys are copied first so callbacks can add or remove waiters without altering
                // the dictionary being enumerated; the ContainsKey check skips waiters removed by
                // an earlier callback in the same pass.
                _waitKeysBuffer.Clear();
                foreach (var key in _waitCalls.Keys)
                {
                    _waitKeysBuffer.Add(key);
                }

                for (int i = 0; i < _waitKeysBuffer.Count; i++)
                {
                    var key = _waitKeysBuffer[i];

                    if (_waitCalls.ContainsKey(key))
                    {
                        var waiter = _waitCalls[key];

                        // WaitCall is a class, so decrementing this reference updates the stored
                        // entry. The entry is removed before its callback runs, which lets the
                        // callback register the same key again.
                        waiter.WaitLeft -= delta;
                        if (waiter.WaitLeft <= 0)
                        {
                            _waitCalls.Remove(waiter.Subject);
                            waiter.Call?.Invoke();
                        }
                    }
                }
            }
              
            if (_waitRealtimeCalls.Count > 0)
            {
                _waitRealtimeKeysBuffer.Clear();
                foreach (var key in _waitRealtimeCalls.Keys)
                {
                    _waitRealtimeKeysBuffer.Add(key);
                }

                for (int i = 0; i < _waitRealtimeKeysBuffer.Count; i++)
                {
                    var key = _waitRealtimeKeysBuffer[i];

                    if (_waitRealtimeCalls.ContainsKey(key))
                    {
                        var waiter = _waitRealtimeCalls[key];

                        waiter.WaitLeft -= unscaledDelta;
                        if (waiter.WaitLeft <= 0)
                        {
                            _waitRealtimeCalls.Remove(waiter.Subject);
                            waiter.Call?.Invoke();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs callback once after wait seconds of scaled game time, so it pauses at timeScale 0.
        /// Reusing a key drops the pending callback and restarts the countdown; a wait of zero or
        /// less fires on the next Update.
        /// </summary>
        public static void WaitAndCall(string key, float wait, Action callback)
        {
            Exists();
            
            if (_waitCalls.ContainsKey(key))
            { 
                RemoveWaiter(key);
            }

            var call = new WaitCall
            {
                Subject = key,
                WaitLeft = wait,
                Call = callback
            };

            _waitCalls.Add(key, call);
        }

        private class WaitCall
        {
            public Action Call;
            public float WaitLeft;
            public string Subject;
        }
        
        private static Dictionary<object, WaitCall> _waitCalls = new Dictionary<object, WaitCall>();
        private static Dictionary<object, WaitCall> _waitRealtimeCalls = new Dictionary<object, WaitCall>();
        private static readonly List<object> _waitKeysBuffer = new List<object>();
        private static readonly List<object> _waitRealtimeKeysBuffer = new List<object>();

        /// <summary>
        /// Cancels a pending scaled waiter; an unknown key is ignored.
        /// </summary>
        public static void RemoveWaiter(string key)
        {
            if (!_waitCalls.ContainsKey(key))
            {
                return;
            }
            
            _waitCalls.Remove(key);
        }

        /// <summary>
        /// Same as WaitAndCall but counts unscaled time, so it still runs while the game is paused
        /// by timeScale.
        /// </summary>
        public static void WaitRealtimeAndCall(string key, float wait, Action callback)
        {
            Exists();
            
            if (_waitRealtimeCalls.ContainsKey(key))
            { 
                RemoveRealtimeWaiter(key);
            }

            var call = new WaitCall
            {
                Subject = key,
                WaitLeft = wait,
                Call = callback
            };

            _waitRealtimeCalls.Add(key, call);
        }

        public static void RemoveRealtimeWaiter(string key)
        {
            if (!_waitRealtimeCalls.ContainsKey(key))
            {
                return;
            }
            
            _waitRealtimeCalls.Remove(key);
        }

        /// <summary>
        /// Returns false and leaves the existing schedule unchanged when the key is already taken;
        /// otherwise schedules and returns true.
        /// </summary>
        public static bool SubscribeNew(string key, Action action, DateTime dateTime)
        {
            Exists();
            
            if (_subscribes.AnyFor(subscription => subscription.Id == key))
            {
                return false;
            }
            
            Subscribe(key, action, dateTime);
            return true;
        }

        /// <summary>
        /// Replaces any existing subscription with the same key, so the newest action and time win.
        /// </summary>
        public static void Subscribe(string key, Action action, DateTime dateTime)
        {
            Exists();
            
            if (_subscribes.AnyFor(subscription => subscription.Id == key))
            {
                Unsubscribe(key);
            }
            
            _subscribes.Add(new TimeCall { Id = key, Call = action, CallTime = dateTime});
        }

        /// <summary>
        /// Returns true when at least one entry with the key was removed.
        /// </summary>
        public static bool Unsubscribe(string key)
        {
            return _subscribes.RemoveAll(subscription => subscription.Id == key) > 0;
        }

        public static bool ExistSubscription(string key) => _subscribes != null && _subscribes.Exists(s => s.Id == key);

        private struct TimeCall
        {
            public Action Call;
            public DateTime CallTime;
            public string Id;
        }
    }
}
