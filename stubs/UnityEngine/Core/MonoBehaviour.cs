// Stand-in for UnityEngine's MonoBehaviour: the base of game scripts. The engine loop calls its
// messages (Awake, OnEnable, Start, Update, ...); it starts and stops coroutines and runs
// Invoke / InvokeRepeating on the player loop.
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        // Start has run (or been started, for a coroutine Start).
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null.");
                return null;
            }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine != null) Coroutines.Stop(this, routine);
        }

        // As in Unity, stops only coroutines that were started by method name; nothing in this
        // code base starts one that way, so this finds none.
        public void StopCoroutine(string methodName)
        {
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
    }
}
