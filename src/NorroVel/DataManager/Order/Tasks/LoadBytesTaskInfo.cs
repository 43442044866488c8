/*
 * Loads raw bytes from the task's path through the bytes provider. Start awaits the read, reports
 * the array through CallFinish and only then calls CallEnded.
 */
using NorroVel.DataManager.Provider;

namespace NorroVel.DataManager.Order.Tasks
{
    public class LoadBytesTaskInfo : ALoadTaskInfo<byte[]>
    {
        private readonly ILoadBytesSerializeProvider _serializeProvider;

        public LoadBytesTaskInfo(ILoadBytesSerializeProvider serializeProvider, OrderTaskProvider provider, string path, System.Action<byte[]> onFinished, int priority) : base(provider, path, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            // If this await throws, neither the finish call nor the end call runs.
            var result = await _serializeProvider.LoadBytesAsync(Path);
            CallFinish(result);
            CallEnded();
        }
    }
}
