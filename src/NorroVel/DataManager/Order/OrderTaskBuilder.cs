/*
 * Collects the settings for one load or save order through chained setters and turns them into a
 * concrete task. BuildAndOrder checks the path, the save object and the data type. BuildByParams
 * then chooses save or load. The load branch switches on the provider, and each Build*Load method
 * or BuildFileSave switches on the data type to create the matching task class. The finished task
 * goes to the callback given at construction; OrderTask passes its OrderTaskInfo there, which
 * queues or merges it. OrderTaskBuilderProtobuf fixes the data type to ProtoBuf, adds a parser and
 * overrides each build step to create protobuf tasks.
 */
using System.Xml.Schema;
using Cysharp.Threading.Tasks;
using NorroVel.DataManager.Order.Tasks;
using Google.Protobuf;
using UnityEngine;
using UnityEngine.Networking;

namespace NorroVel.DataManager.Order
{
    /// <summary>
    /// Each BuildAndOrder call builds a new task, so calling it twice orders two tasks with the
    /// same settings.
    /// </summary>
    public class OrderTaskBuilder<T>
    {
        /// <summary>
        /// Used only by save tasks; load tasks receive _callback instead, so the SetCallback
        /// overload chosen must match the kind of order.
        /// </summary>
        protected System.Action<bool> _boolCallback;
        /// <summary>
        /// Load callback. For String and Bytes it is cast with as to Action&lt;string&gt; or
        /// Action&lt;byte[]&gt;, which gives null when T does not fit, leaving that task with no
        /// callback.
        /// </summary>
        protected System.Action<T> _callback;

        protected OrderTaskResultDataType _dataType;
        /// <summary>
        /// Set only by SetSaveObj; it switches BuildByParams from loading to saving.
        /// </summary>
        protected bool _isSave;
        protected string _path;
        protected int _priority;
        protected OrderTaskProvider _provider;
        protected T _saveObj;

        /// <summary>
        /// Passed on only to ServersAll load tasks; builds for other providers never read either
        /// server field.
        /// </summary>
        protected Provider.ServerRequestControl _serverRequestControl;
        protected Provider.ServerRequestParams _serverRequestParams;
        /// <summary>
        /// Receives the provider and the built task. If it is null, the task is built but handed to
        /// nobody.
        /// </summary>
        protected System.Action<OrderTaskProvider, IOrderTaskInfo> _orderTaskCallback;

        public OrderTaskBuilder(System.Action<OrderTaskProvider, IOrderTaskInfo> orderTaskCallback, OrderTaskProvider provider, OrderTaskResultDataType dataType, string path, int priority = 0)
        {
            _orderTaskCallback = orderTaskCallback;
            _provider = provider;
            _dataType = dataType;
            _path = path;
            _priority = priority;
        }

        /// <summary>
        /// Marks the order as a save. Only the Files provider accepts saves; any other provider
        /// throws in BuildSave.
        /// </summary>
        public OrderTaskBuilder<T> SetSaveObj(T obj)
        {
            _saveObj = obj;
            _isSave = true;
            return this;
        }

        public OrderTaskBuilder<T> SetCallback(System.Action<T> callback)
        {
            _callback = callback;
            return this;
        }

        /// <summary>
        /// Sets the bool result callback used by saves. It does not replace the Action&lt;T&gt;
        /// callback; both can be set.
        /// </summary>
        public OrderTaskBuilder<T> SetCallback(System.Action<bool> callback)
        {
            _boolCallback = callback;
            return this;
        }

        public OrderTaskBuilder<T> SetServerRequestParams(Provider.ServerRequestParams requestParams)
        {
            _serverRequestParams = requestParams;
            return this;
        }

        public OrderTaskBuilder<T> SetServerRequestControl(Provider.ServerRequestControl control)
        {
            _serverRequestControl = control;
            return this;
        }

        public virtual void BuildAndOrder()
        {
            // A null or empty path is rejected before any task is built.
            if (string.IsNullOrEmpty(_path))
            {
                throw new System.NotImplementedException();
            }

            if (_isSave && _saveObj == null)
            {
                throw new System.ArgumentNullException(nameof(_saveObj));
            }

            // ProtoBuf needs a MessageParser, which only OrderTaskBuilderProtobuf carries, so the
            // base builder refuses that type.
            if (_dataType == OrderTaskResultDataType.ProtoBuf)
            {
                throw new System.Exception("Use OrderTaskBuilderProtobuf for protobuf data type");
            }

            BuildByParams();
        }

        protected void BuildByParams()
        {
            // A null task means the provider has no case for the data type, for example Binary on
            // Server or ServersAll. It is reported as ArgumentOutOfRangeException on _dataType.
            IOrderTaskInfo task = _isSave ? BuildSave() : BuildLoad();
            if (task == null)
            {
                throw new System.ArgumentOutOfRangeException(nameof(_dataType));
            }

            _orderTaskCallback?.Invoke(_provider, task);
        }


        private IOrderTaskInfo BuildLoad()
        {
            // An unknown provider value throws here instead of returning null.
            return _provider switch
            {
                OrderTaskProvider.Files => BuildFileLoad(),
                OrderTaskProvider.Server => BuildServerLoad(),
                OrderTaskProvider.Resources => BuildResourceLoad(),
                OrderTaskProvider.StreamingAssets => BuildStreamingAssetsLoad(),
                OrderTaskProvider.ServersAll => BuildServerAllHostsLoad(),
                _ => throw new System.ArgumentOutOfRangeException(nameof(_provider))
            };
        }

        private IOrderTaskInfo BuildSave()
        {
            // Any provider other than Files throws.
            return _provider == OrderTaskProvider.Files
                ? BuildFileSave()
                : throw new System.ArgumentOutOfRangeException(nameof(_provider));
        }

        protected virtual IOrderTaskInfo BuildFileSave()
        {
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    // The save object is written as its ToString text.
                    return new SaveStringTaskInfo(DM.Files, OrderTaskProvider.Files, _path, _saveObj.ToString(),
                        _boolCallback, _priority);

                case OrderTaskResultDataType.Bytes:
                    // as byte[] gives null when T is not byte[], so the save task then receives
                    // null content.
                    return new SaveByteTaskInfo(DM.Files, OrderTaskProvider.Files, _path, _saveObj as byte[],
                        _boolCallback, _priority);

                case OrderTaskResultDataType.Json:
                    return new SaveJsonTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _saveObj, _boolCallback,
                        _priority);

                case OrderTaskResultDataType.Binary:
                    return new SaveBinaryTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _saveObj, _boolCallback,
                        _priority);

                // Unlike the load builders, an unmatched data type throws here instead of
                // returning null.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        protected virtual IOrderTaskInfo BuildFileLoad()
        {
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    return new LoadStringTaskInfo(DM.Files, OrderTaskProvider.Files, _path, _callback as System.Action<string>, _priority);

                case OrderTaskResultDataType.Bytes:
                    return new LoadBytesTaskInfo(DM.Files, OrderTaskProvider.Files, _path, _callback as System.Action<byte[]>, _priority);

                case OrderTaskResultDataType.Json:
                    return new LoadJsonTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _callback, _priority);

                case OrderTaskResultDataType.Binary:
                    return new LoadBinaryTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _callback, _priority);
            }

            // Unmatched data types return null, which BuildByParams turns into an exception.
            return null;
        }

        protected virtual IOrderTaskInfo BuildServerLoad()
        {
            // There is no Binary case here, so a Binary load from Server returns null and fails in
            // BuildByParams.
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    return new LoadStringTaskInfo(DM.Server, OrderTaskProvider.Server, _path, _callback as System.Action<string>, _priority);

                case OrderTaskResultDataType.Bytes:
                    return new LoadBytesTaskInfo(DM.Server, OrderTaskProvider.Server, _path, _callback as System.Action<byte[]>, _priority);

                case OrderTaskResultDataType.Json:
                    return new LoadJsonTaskInfo<T>(DM.Server, OrderTaskProvider.Server, _path, _callback,
                        _priority);
            }

            return null;
        }

        protected virtual IOrderTaskInfo BuildServerAllHostsLoad()
        {
            // Each ServersAll task gets the builder's server params and control. A null one is
            // ignored by SetServerParams or SetServerControl, leaving that task value unset.
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    var stringTask = new LoadStringFromServerAllHostTaskInfo(DM.Server, _path, _callback as System.Action<string>, _priority);
                    stringTask.SetServerParams(_serverRequestParams);
                    stringTask.SetServerControl(_serverRequestControl);
                    return stringTask;

                case OrderTaskResultDataType.Bytes:
                    var bytesTask = new LoadBytesFromServerAllHostTaskInfo(DM.Server, _path, _callback as System.Action<byte[]>, _priority);
                    bytesTask.SetServerParams(_serverRequestParams);
                    bytesTask.SetServerControl(_serverRequestControl);
                    return bytesTask;

                case OrderTaskResultDataType.Json:
                    var jsonTask = new LoadJsonFromServerAllHostTaskInfo<T>(DM.Server, _path, _callback, _priority);
                    jsonTask.SetServerParams(_serverRequestParams);
                    jsonTask.SetServerControl(_serverRequestControl);
                    return jsonTask;
            }

            // Binary is not handled for ServersAll and falls through to null.
            return null;
        }

        protected virtual IOrderTaskInfo BuildStreamingAssetsLoad()
        {
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    return new LoadStringTaskInfo(DM.Streaming, OrderTaskProvider.StreamingAssets, _path, _callback as System.Action<string>, _priority);

                case OrderTaskResultDataType.Bytes:
                    return new LoadBytesTaskInfo(DM.Streaming, OrderTaskProvider.StreamingAssets, _path, _callback as System.Action<byte[]>,
                        _priority);

                case OrderTaskResultDataType.Json:
                    return new LoadJsonTaskInfo<T>(DM.Streaming, OrderTaskProvider.StreamingAssets, _path, _callback,
                        _priority);

                case OrderTaskResultDataType.Binary:
                    return new LoadBinaryTaskInfo<T>(DM.Streaming, OrderTaskProvider.StreamingAssets, _path, _callback,
                        _priority);
            }

            return null;
        }

        protected virtual IOrderTaskInfo BuildResourceLoad()
        {
            switch (_dataType)
            {
                case OrderTaskResultDataType.String:
                    return new LoadStringTaskInfo(DM.Resources, OrderTaskProvider.Resources, _path, _callback as System.Action<string>, _priority);

                case OrderTaskResultDataType.Bytes:
                    return new LoadBytesTaskInfo(DM.Resources, OrderTaskProvider.Resources, _path, _callback as System.Action<byte[]>, _priority);

                case OrderTaskResultDataType.Json:
                    return new LoadJsonTaskInfo<T>(DM.Resources, OrderTaskProvider.Resources, _path, _callback,
                        _priority);

                case OrderTaskResultDataType.Binary:
                    return new LoadBinaryTaskInfo<T>(DM.Resources, OrderTaskProvider.Resources, _path, _callback,
                        _priority);
            }

            return null;
        }
    }

    /// <summary>
    /// The constructor fixes the data type to ProtoBuf. T must be a protobuf message so the parser
    /// can produce it from bytes.
    /// </summary>
    public class OrderTaskBuilderProtobuf<T> : OrderTaskBuilder<T> where T : IMessage<T>
    {
        private Google.Protobuf.MessageParser<T> _parser;

        public OrderTaskBuilderProtobuf(System.Action<OrderTaskProvider, IOrderTaskInfo> orderTaskCallback, Google.Protobuf.MessageParser<T> parser,
            OrderTaskProvider provider, string path, int priority = 0) : base(orderTaskCallback, provider, OrderTaskResultDataType.ProtoBuf, path, priority)
        {
            _parser = parser;
        }

        /// <summary>
        /// Repeats the base checks except the ProtoBuf rejection and adds a parser check, which is
        /// why base.BuildAndOrder is not called.
        /// </summary>
        public override void BuildAndOrder()
        {
            if (string.IsNullOrEmpty(_path))
            {
                throw new System.NotImplementedException();
            }

            if (_isSave && _saveObj == null)
            {
                throw new System.ArgumentNullException(nameof(_saveObj));
            }

            if (_parser == null)
            {
                throw new System.ArgumentNullException(nameof(_parser));
            }

            BuildByParams();
        }

        protected override IOrderTaskInfo BuildFileLoad()
        {
            // Falls back to the base switch for any non-ProtoBuf type.
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildFileLoad();

            // The parser goes to the task so it can turn the loaded bytes into T.
            IOrderTaskInfo task = new LoadProtobufTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _parser,
                _callback, _priority);
            return task;
        }

        protected override IOrderTaskInfo BuildFileSave()
        {
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildFileSave();

            // Saves get no parser; the task receives the message object itself.
            IOrderTaskInfo task = new SaveProtobufTaskInfo<T>(DM.Files, OrderTaskProvider.Files, _path, _saveObj,
                _boolCallback, _priority);
            return task;
        }

        protected override IOrderTaskInfo BuildServerLoad()
        {
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildServerLoad();

            IOrderTaskInfo task = new LoadProtobufTaskInfo<T>(DM.Server, OrderTaskProvider.Server, _path, _parser,
                _callback, _priority);
            return task;
        }

        protected override IOrderTaskInfo BuildServerAllHostsLoad()
        {
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildServerAllHostsLoad();

            // Same wiring as the base ServersAll builders: the server params and control are
            // copied onto the task, and null ones are ignored.
            var protoTask = new LoadProtobufFromServerAllHostTaskInfo<T>(DM.Server, _path, _parser,
                _callback, _priority);
            protoTask.SetServerParams(_serverRequestParams);
            protoTask.SetServerControl(_serverRequestControl);
            return protoTask;
        }

        protected override IOrderTaskInfo BuildResourceLoad()
        {
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildResourceLoad();

            IOrderTaskInfo task = new LoadProtobufTaskInfo<T>(DM.Resources, OrderTaskProvider.Resources, _path,
                _parser, _callback, _priority);
            return task;
        }

        protected override IOrderTaskInfo BuildStreamingAssetsLoad()
        {
            if (_dataType != OrderTaskResultDataType.ProtoBuf)
                return base.BuildStreamingAssetsLoad();

            IOrderTaskInfo task = new LoadProtobufTaskInfo<T>(DM.Streaming, OrderTaskProvider.StreamingAssets, _path,
                _parser, _callback, _priority);
            return task;
        }
    }
}
