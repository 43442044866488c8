/*
 * Gives each MonoBehaviour type T one shared instance. Reading Instance creates a GameObject with
 * a T component when none is stored. When a component of this class wakes, it either claims the
 * slot, passes its GameObject to UnityProxy.DontDestroyOnLoad and calls LateAwake, or destroys its
 * own GameObject because another instance already holds the slot.
 */
using UnityEngine;
using PurrNet;

namespace Assets.Scripts.Shared
{
    /// <summary>
    /// Паттерн реализует объект-одиночка
    /// </summary>
    public class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T instance;
        private static object lockObject = new object();

        /// <summary>
        /// Свойство Instance синглетона
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an object.
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            GameObject singleton = new GameObject("Singleton: " + typeof(T).ToString());
                            instance = singleton.AddComponent<T>();
                        }
                    }
                }

                return instance;
            }
        }


        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        private void Awake()
        {
            // UnityEngine.Object's bool conversion treats a destroyed instance as false, so a
            // destroyed singleton lets the next one claim the slot.
            if (instance)
            {
                // This removes the whole duplicate GameObject, including any other components on
                // it.
                DestroyImmediate(gameObject);
            }
            else
            {
                instance = GetComponent<T>();
                UnityProxy.DontDestroyOnLoad(gameObject);

                LateAwake();
            }
        }

        private void OnDestroy()
        {
        }

        protected virtual void LateAwake()
        {
        }

        public virtual void Init()
        {
        }
    }
}
