// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent / UnityEvent<T>, lists of
// runtime listeners that Invoke calls in the order they were added. Listeners are not copied by
// Instantiate (only the event object is), as with Unity's runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();

        internal List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();

        internal void Add(Delegate call)
        {
            if (call != null) Listeners.Add(call);
        }

        // Removes one registration of the same method on the same target.
        internal void Remove(Delegate call)
        {
            if (call == null) return;
            var list = Listeners;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (Equals(list[i], call))
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        public void RemoveAllListeners() => Listeners.Clear();

        // The listeners as they were when Invoke started, so a listener may add or remove others.
        internal Delegate[] Snapshot() => Listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (var d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
