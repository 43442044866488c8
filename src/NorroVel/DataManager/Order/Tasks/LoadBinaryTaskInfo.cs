/*
 * Queues a binary load of a value of type T from the task's path. Start awaits the provider,
 * passes the result to the finish step and then ends the task.
 */
using NorroVel.DataManager.Provider;

namespace NorroVel.DataManager.Order.Tasks
{
    public class LoadBinaryTaskInfo<T> : ALoadTaskInfo<T>
    {
        private readonly ILoadBinarySerializeProvider _serializeProvider;

        public LoadBinaryTaskInfo(ILoadBinarySerializeProvider serializeProvider, OrderTaskProvider provider, string path, System.Action<T> onFinished, int priority) : base(provider, path, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            // An exception here skips both CallFinish and CallEnded.
            var result = await _serializeProvider.LoadBinaryAsync<T>(Path);
            CallFinish(result);
            CallEnded();
        }
    }
}
