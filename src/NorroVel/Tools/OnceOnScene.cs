/*
 * Holds one scene-persistent set of shared references (camera, event system, debug console) behind
 * static accessors. The first instance keeps itself, and any later copy destroys its own
 * GameObject. The console's open and close events hide and restore the ad banner when ads are
 * initialised.
 */
using NorroVel.Ads;
using LunarConsolePlugin;
using PurrNet;
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorroVel.Tools
{
    public class OnceOnScene : MonoBehaviour
    {
        public static OnceOnScene Instance;

        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private EventSystem _eventSystem;

        [SerializeField]
        private LunarConsole _lunarConsole;

        /// <summary>
        /// These read through Instance, so accessing them before any Awake has run throws a
        /// NullReferenceException.
        /// </summary>
        public static Camera Camera => Instance._camera;
        public static EventSystem EventSystem => Instance._eventSystem;
        public static LunarConsole LunarConsole => Instance._lunarConsole;

        public void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                UnityProxy.DontDestroyOnLoad(gameObject);
            }
            else
            {
                UnityProxy.Destroy(gameObject);
            }

            // This runs for every instance, kept or duplicate, and deactivates and destroys the
            // referenced console object.
            _lunarConsole.gameObject.SetActive(false);
            UnityProxy.Destroy(_lunarConsole.gameObject);
        }

        private void Start()
        {
            LunarConsole.onConsoleOpened += () =>
            {
                if (AdsManager.IsInited)
                {
                    AdsManager.SetBannerActive(false);
                }
            };
            
            LunarConsole.onConsoleClosed += () =>
            {
                if (AdsManager.IsInited)
                {
                    AdsManager.SetBannerActive(true);
                }
            };
        }
    }
}
