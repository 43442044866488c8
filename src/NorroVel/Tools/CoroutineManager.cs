/*
 * Lets code without its own MonoBehaviour start and stop coroutines on a shared host. Each static
 * call first creates the host on demand, names it and keeps it across scene loads, then forwards
 * to Unity's StartCoroutine or StopCoroutine on it.
 */
using System.Collections;
using UnityEngine;

namespace NorroVel.Tools
{
    public class CoroutineManager : MonoBehaviour
    {
        private static CoroutineManager _instance;

        /// <summary>
        /// Stops the shared instance's coroutines, not only this component's.
        /// </summary>
        public void OnDestroy()
        {
            if (_instance == null)
            {
                return;
            }
            _instance.StopAllCoroutines();
        }

        private static bool Exists()
        {
            if (_instance == null)
            {
                _instance = new GameObject().AddComponent<CoroutineManager>();
                _instance.name = "CoroutineManager";
                DontDestroyOnLoad(_instance.gameObject);
            }
            return true;
        }

        public static Coroutine StartCoroutineStatic(IEnumerator routine)
        {
            Exists();
            return _instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Unity matches the same enumerator object that was passed when the coroutine was started.
        /// </summary>
        public static void StopCoroutineStatic(IEnumerator routine)
        {
            Exists();
            _instance.StopCoroutine(routine);
        }

        public static void StopCoroutineStatic(Coroutine coroutine)
        {
            Exists();
            _instance.StopCoroutine(coroutine);
        }

        public static void StopCoroutineStatic(string coroutineName)
        {
            Exists();
            _instance.StopCoroutine(coroutineName);
        }
    }
}
