/*
 * Save tasks that write one value to the task's path and report a bool through callbacks.
 * ASaveTaskInfo holds the data and the callback chain shared by the five format variants. Merge
 * joins another same-typed save's callbacks into this one, and CallCancel reports false and clears
 * the chain. Each subclass's Start awaits its own provider, passes the bool result to CallFinish,
 * then calls CallEnded.
 */
using NorroVel.DataManager.Provider;
using Google.Protobuf;

namespace NorroVel.DataManager.Order.Tasks
{
    public abstract class ASaveTaskInfo<T> : AOrderTaskInfo<T>
    {
        /// <summary>
        /// Multicast callback chain; it is not readonly because Merge appends to it and CallCancel
        /// clears it.
        /// </summary>
        protected System.Action<bool> _onFinished;
        /// <summary>
        /// The value written by Start; it is set once in the constructor and never replaced,
        /// including by Merge.
        /// </summary>
        protected readonly T _data;

        protected ASaveTaskInfo(OrderTaskProvider provider, string path, T obj, System.Action<bool> onFinished, int priority) : base(provider, path, priority)
        {
            _data = obj;
            _onFinished = onFinished;
        }

        protected void CallFinish(bool obj)
        {
            // Invokes each joined callback with the same result; after CallCancel the chain is
            // null and nothing runs.
            _onFinished?.Invoke(obj);
        }

        public override void Merge(IOrderTaskInfo task)
        {
            // A task of any other type is ignored, so its callbacks are dropped. Only the
            // callbacks move over and this task's _data is what gets saved, so with task B merged
            // into task A, B's callers hear the result of writing A's data.
            if (task is ASaveTaskInfo<T> taskInfo)
            {
                _onFinished += taskInfo._onFinished;
            }
        }

        public override void CallCancel()
        {
            // Callers get false first. Clearing afterwards means a Start already awaiting its
            // provider finds no callbacks when it finishes, so no caller is told twice.
            CallFinish(false);
            _onFinished = null;
        }
    }

    public class SaveBinaryTaskInfo<T> : ASaveTaskInfo<T>
    {
        private readonly ISaveBinarySerializeProvider _serializeProvider;

        public SaveBinaryTaskInfo(ISaveBinarySerializeProvider serializeProvider, OrderTaskProvider provider, string path, T obj, System.Action<bool> onFinished, int priority) : base(provider, path, obj, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.SaveBinaryAsync<T>(Path, _data);
            CallFinish(result);
            CallEnded();
        }
    }

    public class SaveByteTaskInfo : ASaveTaskInfo<byte[]>
    {
        private readonly ISaveBytesSerializeProvider _serializeProvider;

        public SaveByteTaskInfo(ISaveBytesSerializeProvider serializeProvider, OrderTaskProvider provider, string path, byte[] obj, System.Action<bool> onFinished, int priority) : base(provider, path, obj, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.SaveBytesAsync(Path, _data);
            CallFinish(result);
            CallEnded();
        }
    }

    public class SaveJsonTaskInfo<T> : ASaveTaskInfo<T>
    {
        private readonly ISaveJsonSerializeProvider _serializeProvider;

        public SaveJsonTaskInfo(ISaveJsonSerializeProvider serializeProvider, OrderTaskProvider provider, string path, T obj, System.Action<bool> onFinished, int priority) : base(provider, path, obj, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.SaveJsonAsync<T>(Path, _data);
            CallFinish(result);
            CallEnded();
        }
    }

    public class SaveProtobufTaskInfo<T> : ASaveTaskInfo<T> where T :IMessage<T>
    {
        private readonly ISaveProtobufSerializeProvider _serializeProvider;

        public SaveProtobufTaskInfo(ISaveProtobufSerializeProvider serializeProvider, OrderTaskProvider provider, string path, T obj, System.Action<bool> onFinished, int priority) : base(provider, path, obj, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            // The protobuf provider takes the message first and the path second, unlike the other
            // save calls.
            var result = await _serializeProvider.SaveProtobufAsync<T>(_data, Path);
            CallFinish(result);
            CallEnded();
        }
    }

    public class SaveStringTaskInfo : ASaveTaskInfo<string>
    {
        private readonly ISaveStringSerializeProvider _serializeProvider;

        public SaveStringTaskInfo(ISaveStringSerializeProvider serializeProvider, OrderTaskProvider provider, string path, string obj, System.Action<bool> onFinished, int priority) : base(provider, path, obj, onFinished, priority)
        {
            _serializeProvider = serializeProvider;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            var result = await _serializeProvider.SaveStringAsync(Path, _data);
            CallFinish(result);
            CallEnded();
        }
    }
}
