/*
 * Raises OnEveryUpdateExecute once per frame while IsActivate is true, from a single persistent
 * instance; a later duplicate destroys its own GameObject. The class does not create itself, so an
 * instance must exist in a scene.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NorroVel.Tools
{
    public class ApplicationTickExecuter : MonoBehaviour
    {
        public static event Action OnEveryUpdateExecute;

        public static ApplicationTickExecuter Instance;
        public static bool IsActivate = false;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (Instance != this)
            {
                Object.Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (IsActivate)
            {
                OnEveryUpdateExecute?.Invoke();
            }
        }
    }
}
