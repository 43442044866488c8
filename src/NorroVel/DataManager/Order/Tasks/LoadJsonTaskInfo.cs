/*
 * Loads a value of type T as JSON from the task's path. Start awaits the JSON provider, passes the
 * parsed result to CallFinish, then calls CallEnded.
 */
using NorroVel.DataManager.Provider;

namespace NorroVel.DataManager.Order.Tasks
{
    public class LoadJsonTaskInfo<T> : ALoadTaskInfo<T>
    {
        private readonly ILoadJsonSerializeProvider _serializeProvider;

        public LoadJsonTaskInfo(ILoadJsonSerializeProvider serializeProvider, OrderTaskProvider provider, string path, System.Action<T> onFinished, int priority) : base(provider, path, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            // T is chosen by the caller and passed straight to the provider's generic load.
            var result = await _serializeProvider.LoadJsonAsync<T>(Path);
            CallFinish(result);
            CallEnded();
        }
    }
}
