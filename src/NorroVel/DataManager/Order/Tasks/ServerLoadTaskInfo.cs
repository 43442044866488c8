/*
 * Loads from a server across all hosts in four formats. The abstract base fixes the task's
 * provider to OrderTaskProvider.ServersAll and builds the request parameters and control object
 * lazily. Each Start first calls PrepareServerStart, then hands both objects to the matching
 * ServerProvider load, reports the result through CallFinish and calls CallEnded. CallCancel uses
 * the same control object, so its flag lands on the instance the provider receives, whether the
 * cancel comes before or during the request.
 */
using NorroVel.DataManager.Provider;
using Google.Protobuf;

namespace NorroVel.DataManager.Order.Tasks
{
    public abstract class ALoadFromServerAllHostTaskInfo<T> : ALoadTaskInfo<T>
    {
        /// <summary>
        /// Shared by all four Start methods; the base class is given OrderTaskProvider.ServersAll
        /// rather than this object.
        /// </summary>
        protected readonly ServerProvider _provider;

        protected ALoadFromServerAllHostTaskInfo(ServerProvider serverProvider, string path, System.Action<T> onFinished, int priority) : base(OrderTaskProvider.ServersAll, path, onFinished, priority)
        {
            _provider = serverProvider;
        }

        protected void PrepareServerStart()
        {
            // The ??= operator keeps parameters or a control object set earlier, such as one
            // created by CallCancel, instead of replacing them. The parameters combine this task's
            // path with the all-hosts path type and a fixed service name.
            ServerRequestParams ??= new ServerRequestParams(_path, ServerPathType.AllHosts, "Default Service");
            ServerRequestControl ??= new ServerRequestControl();
        }

        /// <summary>
        /// Sets the cancel flag before the base cancel so the running request can see it and stop.
        /// If Start has not run yet, the control object is created here and kept by PrepareServerStart.
        /// </summary>
        public override void CallCancel()
        {
            ServerRequestControl ??= new ServerRequestControl();
            ServerRequestControl.ShouldCancel = true;
            base.CallCancel();
        }
    }

    public class LoadBytesFromServerAllHostTaskInfo : ALoadFromServerAllHostTaskInfo<byte[]>
    {
        public LoadBytesFromServerAllHostTaskInfo(ServerProvider serverProvider, string path, System.Action<byte[]> onFinished, int priority) : base(serverProvider, path, onFinished, priority)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            // This call must come before the load, which receives ServerRequestParams and
            // ServerRequestControl as they stand.
            PrepareServerStart();
            var result = await _provider.LoadBytesAsync(ServerRequestParams, ServerRequestControl);
            CallFinish(result);
            CallEnded();
        }
    }

    public class LoadJsonFromServerAllHostTaskInfo<T> : ALoadFromServerAllHostTaskInfo<T>
    {
        public LoadJsonFromServerAllHostTaskInfo(ServerProvider serverProvider, string path, System.Action<T> onFinished, int priority) : base(serverProvider, path, onFinished, priority)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            PrepareServerStart();
            // T is passed to the provider's generic JSON load, which returns the parsed value.
            var result = await _provider.LoadJsonAsync<T>(ServerRequestParams, ServerRequestControl);
            CallFinish(result);
            CallEnded();
        }
    }

    public class LoadProtobufFromServerAllHostTaskInfo<T> : ALoadFromServerAllHostTaskInfo<T> where T : IMessage<T>
    {
        private readonly MessageParser<T> _parser;

        public LoadProtobufFromServerAllHostTaskInfo(ServerProvider serverProvider, string path, MessageParser<T> parser, System.Action<T> onFinished, int priority) : base(serverProvider, path, onFinished, priority)
        {
            _parser = parser;
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            PrepareServerStart();
            // The parser from the constructor goes first, ahead of the request parameters and
            // control.
            var result = await _provider.LoadProtobufAsync<T>(_parser, ServerRequestParams, ServerRequestControl);
            CallFinish(result);
            CallEnded();
        }
    }

    public class LoadStringFromServerAllHostTaskInfo : ALoadFromServerAllHostTaskInfo<string>
    {
        public LoadStringFromServerAllHostTaskInfo(ServerProvider serverProvider, string path, System.Action<string> onFinished, int priority) : base(serverProvider, path, onFinished, priority)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTaskVoid Start()
        {
            PrepareServerStart();
            // This follows the same sequence as the other server loads and differs only in the
            // provider method and the result type.
            var result = await _provider.LoadStringAsync(ServerRequestParams, ServerRequestControl);
            CallFinish(result);
            CallEnded();
        }
    }
}
