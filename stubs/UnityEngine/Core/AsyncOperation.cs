// Stand-in for UnityEngine's AsyncOperation and ResourceRequest: an operation the player loop
// completes; coroutines yielding it resume once isDone, and `completed` fires then (or at once
// for a handler added after completion).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public virtual bool isDone => m_IsDone;

        public virtual float progress => m_IsDone ? 1f : m_Progress;

        public bool allowSceneActivation { get; set; } = true;

        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) { value?.Invoke(this); return; }
                m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        // For the engine's operations: progress so far, and completion (raising `completed`).
        protected internal void SetProgress(float value) => m_Progress = value;

        protected internal void Complete()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            var handlers = m_Completed;
            m_Completed = null;
            if (handlers == null) return;
            foreach (Action<AsyncOperation> h in handlers.GetInvocationList())
            {
                try { h(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset => m_Asset;
    }
}
