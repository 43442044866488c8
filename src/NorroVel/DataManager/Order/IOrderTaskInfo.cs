/*
 * Queued data task with a provider, priority and path. Start runs fire-and-forget as UniTaskVoid,
 * so completion is observed through OnEnded, which passes the task itself.
 */
using System;
using Cysharp.Threading.Tasks;

namespace NorroVel.DataManager.Order
{
    public interface IOrderTaskInfo
    {
        event Action<IOrderTaskInfo> OnEnded;
        public OrderTaskProvider Provider { get; }
        
        public int Priority { get; }
        public string Path { get; }
        
        UniTaskVoid Start();
        
        void Merge(IOrderTaskInfo task);

        void CallCancel();
    }
}
