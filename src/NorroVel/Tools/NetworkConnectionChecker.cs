/*
 * Tracks whether the device has internet and raises static events when that state flips. A
 * persistent MonoBehaviour runs a loop. In reachability mode it reads Unity's internetReachability
 * every second. In ping mode it starts a ping round every three seconds. Both paths feed
 * SetConnectionResult, which holds the cached state and fires the events on change.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using PurrNet;
using UnityEngine;
using Application = UnityEngine.Device.Application;
using NetworkReachability = UnityEngine.NetworkReachability;
using Ping = System.Net.NetworkInformation.Ping;

namespace NorroVel.Tools
{
    public class NetworkConnectionChecker : MonoBehaviour
    {
        public static event Action OnInternetConnected;
        public static event Action OnInternetDisconnected;
        public static event Action OnInternetChanged;

        private static Coroutine _connectionCoroutine;
        private static bool _isConnected;
        /// <summary>
        /// Reading this creates the checker if needed. In ping mode it returns the last ping
        /// result; otherwise it queries reachability now, which can also fire the change events.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                CheckInstance();

                if (_isCheckByPing)
                {
                    return _isConnected;
                }

                return IsConnectionReachable();
            }
        }
        
        private static bool _isCheckByPing;
        private static bool _isWorking;
        /// <summary>
        /// Realtime waits keep polling while timeScale is 0; the instances are reused each loop
        /// pass.
        /// </summary>
        private readonly WaitForSecondsRealtime _connectionWaiter = new WaitForSecondsRealtime(1);
        private readonly WaitForSecondsRealtime _connectionWaiterForPing = new WaitForSecondsRealtime(3);
        
        private static Ping _pingSender = new Ping();
        private static bool _isPingWorking;
        private static NetworkConnectionChecker _instance;

        private static void CheckInstance()
        {
            if (_instance == null)
            {
                Initialize(_isCheckByPing);
            }
        }

        /// <summary>
        /// Only the first call creates the object and sets the mode; later calls just set
        /// _isWorking and leave the mode unchanged.
        /// </summary>
        public static void Initialize(bool isCheckByPing = false)
        {
            _isWorking = true;

            if (_instance == null)
            {
                _instance = new GameObject("NetworkConnectionChecker").AddComponent<NetworkConnectionChecker>();
                UnityProxy.DontDestroyOnLoad(_instance);
                _isCheckByPing = isCheckByPing;
                _instance.StartCoroutine(_instance.CheckConnectionCoroutine());
            }
        }

        /// <summary>
        /// The flag is set before CheckInstance, so a checker created here starts in the requested
        /// mode; a running loop picks up the change on its next pass.
        /// </summary>
        public static void SetInterCheckByPing(bool isCheckByPing)
        {
            _isCheckByPing = isCheckByPing;
            CheckInstance();
        }

        private void OnDestroy()
        {
            _isWorking = false;
            if (_connectionCoroutine != null)
            {
                StopCoroutine(_connectionCoroutine);
            }
        }

        private IEnumerator CheckConnectionCoroutine()
        {
            // The loop runs until OnDestroy clears _isWorking. A ping round is started without
            // waiting for it, so rounds can overlap the next interval.
            while (_isWorking)
            {
                if (_isCheckByPing)
                {
                    StartCoroutine(CheckConnectionByPing());
                }
                else
                {
                    IsConnectionReachable();
                }
                
                yield return _isCheckByPing ? _connectionWaiterForPing : _connectionWaiter;
            }
        }

        public static bool IsConnectionReachable()
        {
            var reachable = Application.internetReachability != NetworkReachability.NotReachable;
            SetConnectionResult(reachable);
            return _isConnected;
        }

        private IEnumerator CheckConnectionByPing()
        {
            // Guards against overlapping rounds, since one round can take up to about 20 seconds,
            // longer than the three-second interval.
            if (_isPingWorking)
            {
                yield break;
            }

            _isPingWorking = true;
            
            var result = IPStatus.Unknown;
            var reachable = Application.internetReachability != NetworkReachability.NotReachable;

            if (reachable)
            {
                // Up to ten attempts; the round stops early on a successful reply or when
                // reachability drops to NotReachable.
                for (int i = 0; i < 10; i++)
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        break;
                    }
                    
                    Task<PingReply> pingTask = null;
                    
                    try
                    {
                        pingTask = _pingSender.SendPingAsync("8.8.8.8", 2000);
                    }
                    catch
                    {
                        pingTask = null;   
                    }

                    if (pingTask != null)
                    {
                        // Each attempt waits until the task completes or two realtime seconds
                        // pass, then cancels the outstanding ping on timeout.
                        var timeout = Time.realtimeSinceStartup + 2f;
                        yield return new WaitUntil(() => ( pingTask?.IsCompleted ?? true) || Time.realtimeSinceStartup > timeout);
                        if (pingTask.IsCompleted == false)
                        {
                            _pingSender.SendAsyncCancel();
                        }
                    }

                    // Anything other than a completed task with a Success reply counts as failure.
                    // If the device was unreachable from the start, result stays Unknown and the
                    // state becomes disconnected.
                    result = pingTask != null && pingTask.Status == TaskStatus.RanToCompletion
                        ? pingTask.Result?.Status ?? IPStatus.Unknown
                        : IPStatus.Unknown;
                    if (result == IPStatus.Success)
                    {
                        break;
                    }
                }
            }
            
            _isPingWorking = false;
            SetConnectionResult(result == IPStatus.Success);
        }

        private static void SetConnectionResult(bool isConnected)
        {
            // Events fire only on a transition, and the cached value is updated before the
            // handlers run. The cache starts false, so the first connected result fires Connected
            // and Changed, while a first disconnected result fires nothing.
            if (_isConnected && isConnected == false)
            {
                _isConnected = isConnected;
                OnInternetDisconnected?.Invoke();
                OnInternetChanged?.Invoke();
            }
            else if(_isConnected == false && isConnected)
            {
                _isConnected = isConnected;
                OnInternetConnected?.Invoke();
                OnInternetChanged?.Invoke();
            }
            
            _isConnected = isConnected;
        }
    }
}
