/*
 * Loads text from the task's path through the string provider. Start awaits the read, reports the
 * string through CallFinish and afterwards calls CallEnded, so the callbacks run before the task
 * is marked ended.
 */
using NorroVel.DataManager.Provider;

namespace NorroVel.DataManager.Order.Tasks
{
    public class LoadStringTaskInfo : ALoadTaskInfo<string>
    {
        private readonly ILoadStringSerializeProvider _serializeProvider;

        public LoadStringTaskInfo(ILoadStringSerializeProvider serializeProvider, OrderTaskProvider provider, string path, System.Action<string> onFinished, int priority) : base(provider, path, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.LoadStringAsync(Path);
            CallFinish(result);
            CallEnded();
        }
    }
}
