/*
 * Exposes application pause, resume and focus changes as static events. Adding a handler first
 * makes sure a persistent host object exists, so Unity's callbacks reach this component only after
 * a subscription or when an instance is placed by hand. Pause handlers run directly inside Unity's
 * callback, while resume and focus handlers are queued through UnityMainThreadDispatcher.
 */
using System;
using UnityEngine;

namespace NorroVel.Tools
{
    public class ApplicationPauseExecute : MonoBehaviour
    {
        private static ApplicationPauseExecute _instance;

        private static event Action _onApplicationPauseEvent;
        /// <summary>
        /// Only adding a handler creates the host; removing one does not.
        /// </summary>
        public static event Action OnApplicationPauseEvent
        {
            add
            {
                CheckInstance();
                _onApplicationPauseEvent += value;
            }
            remove
            {
                _onApplicationPauseEvent -= value;
            }
        }

        private static event Action _onApplicationUnpauseEvent;
        public static event Action OnApplicationUnpauseEvent
        {
            add
            {
                CheckInstance();
                _onApplicationUnpauseEvent += value;
            }
            remove
            {
                _onApplicationUnpauseEvent -= value;
            }
        }

        private static event Action<bool> _onApplicationFocusEvent;
        public static event Action<bool> OnApplicationFocusEvent
        {
            add
            {
                CheckInstance();
                _onApplicationFocusEvent += value;
            }
            remove
            {
                _onApplicationFocusEvent -= value;
            }
        }


        private static void CheckInstance()
        {
            if (_instance == null)
            {
                // The host is kept across scene loads, so subscriptions outlive the scene they
                // were made in.
                var go = new GameObject("ApplicationPauseExecute");
                _instance = go.AddComponent<ApplicationPauseExecute>();
                DontDestroyOnLoad(go);
            }
        }

        private void Awake()
        {
            // An instance added by hand also becomes the host, and the latest Awake replaces any
            // earlier reference.
            _instance = this;
        }
        

        /// <summary>
        /// Unity passes true on pause and false on resume.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                _onApplicationPauseEvent?.Invoke();
            }
            else
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    _onApplicationUnpauseEvent?.Invoke();
                });
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // Focus changes are queued for both gain and loss, and the flag is passed through.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                _onApplicationFocusEvent?.Invoke(hasFocus);
            });

        }
    }
}
