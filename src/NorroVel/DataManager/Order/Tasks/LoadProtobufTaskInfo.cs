/*
 * Loads a protobuf message of type T from the task's path, using the parser supplied at
 * construction. Start awaits the protobuf provider, reports the message through CallFinish, then
 * calls CallEnded.
 */
using NorroVel.DataManager.Provider;
using Google.Protobuf;

namespace NorroVel.DataManager.Order.Tasks
{
    public class LoadProtobufTaskInfo<T> : ALoadTaskInfo<T> where T : IMessage<T>
    {
        private readonly ILoadProtobufSerializeProvider _serializeProvider;
        /// <summary>
        /// Given to the provider in Start so it can turn the loaded data into a T.
        /// </summary>
        private readonly MessageParser<T> _parser;

        public LoadProtobufTaskInfo(ILoadProtobufSerializeProvider serializeProvider, OrderTaskProvider provider, string path, MessageParser<T> parser, System.Action<T> onFinished, int priority) : base(provider, path, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
            _parser = parser;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.LoadProtobufAsync<T>(_parser, Path);
            CallFinish(result);
            CallEnded();
        }
    }
}
