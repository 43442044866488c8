// Stand-in for PurrNet's RPC attributes ([ServerRpc], [ObserversRpc], [TargetRpc], [Rpc]). They
// record, in every form the code writes them (positional, named, property assignments), what the
// method declares; the weaver step (stubs/Weaver) makes a marked method ask RpcWeaving where its
// body runs.
using System;
using PurrNet.Transports;

namespace PurrNet
{
    /// <summary>What every RPC attribute records.</summary>
    public abstract class RpcAttributeBase : Attribute
    {
        public Channel channel { get; set; } = Channel.ReliableOrdered;
        public bool runLocally { get; set; }
        public bool requireServer { get; set; }
        public bool bufferLast { get; set; }
        public bool excludeOwner { get; set; }
        public bool excludeSender { get; set; }
        public bool requireOwnership { get; set; }
        public bool gatherStats { get; set; }
        public bool staticRpc { get; set; }
        public CompressionLevel compressionLevel { get; set; }
        public bool asyncCompress { get; set; }
        public float asyncTimeoutInSec { get; set; } = 5f;

        /// <summary>The kind of RPC the attribute declares.</summary>
        public abstract RPCType rpcType { get; }
    }

    /// <summary>A method a client calls to run on the server.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ServerRpcAttribute : RpcAttributeBase
    {
        public ServerRpcAttribute(Channel channel = Channel.ReliableOrdered, bool requireOwnership = true,
            bool runLocally = false, bool requireServer = true, CompressionLevel compressionLevel = CompressionLevel.None,
            bool asyncCompress = false, float asyncTimeoutInSec = 5f, bool gatherStats = false)
        {
            this.channel = channel;
            this.requireOwnership = requireOwnership;
            this.runLocally = runLocally;
            this.requireServer = requireServer;
            this.compressionLevel = compressionLevel;
            this.asyncCompress = asyncCompress;
            this.asyncTimeoutInSec = asyncTimeoutInSec;
            this.gatherStats = gatherStats;
        }

        public override RPCType rpcType => RPCType.ServerRPC;
    }

    /// <summary>A method the server calls to run on every observer of the object.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ObserversRpcAttribute : RpcAttributeBase
    {
        public ObserversRpcAttribute(Channel channel = Channel.ReliableOrdered, bool runLocally = false,
            bool bufferLast = false, bool requireServer = true, bool excludeOwner = false, bool excludeSender = false,
            CompressionLevel compressionLevel = CompressionLevel.None, bool asyncCompress = false,
            float asyncTimeoutInSec = 5f, bool gatherStats = false)
        {
            this.channel = channel;
            this.runLocally = runLocally;
            this.bufferLast = bufferLast;
            this.requireServer = requireServer;
            this.excludeOwner = excludeOwner;
            this.excludeSender = excludeSender;
            this.compressionLevel = compressionLevel;
            this.asyncCompress = asyncCompress;
            this.asyncTimeoutInSec = asyncTimeoutInSec;
            this.gatherStats = gatherStats;
        }

        public override RPCType rpcType => RPCType.ObserversRPC;
    }

    /// <summary>A method the server calls to run on one player (its first parameter).</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class TargetRpcAttribute : RpcAttributeBase
    {
        public TargetRpcAttribute(Channel channel = Channel.ReliableOrdered, bool runLocally = false,
            bool bufferLast = false, bool requireServer = true, CompressionLevel compressionLevel = CompressionLevel.None,
            bool asyncCompress = false, float asyncTimeoutInSec = 5f, bool staticRpc = false, bool gatherStats = false)
        {
            this.channel = channel;
            this.runLocally = runLocally;
            this.bufferLast = bufferLast;
            this.requireServer = requireServer;
            this.compressionLevel = compressionLevel;
            this.asyncCompress = asyncCompress;
            this.asyncTimeoutInSec = asyncTimeoutInSec;
            this.staticRpc = staticRpc;
            this.gatherStats = gatherStats;
        }

        public override RPCType rpcType => RPCType.TargetRPC;
    }

    /// <summary>The general form: the kind is given as the first argument.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class RpcAttribute : RpcAttributeBase
    {
        private readonly RPCType _type;

        public RpcAttribute(RPCType rpcType, Channel channel = Channel.ReliableOrdered, bool runLocally = false,
            bool bufferLast = false, bool requireOwnership = false, bool requireServer = true, bool excludeOwner = false,
            bool excludeSender = false, CompressionLevel compressionLevel = CompressionLevel.None,
            bool asyncCompress = false, float asyncTimeoutInSec = 5f, bool gatherStats = false)
        {
            _type = rpcType;
            this.channel = channel;
            this.runLocally = runLocally;
            this.bufferLast = bufferLast;
            this.requireOwnership = requireOwnership;
            this.requireServer = requireServer;
            this.excludeOwner = excludeOwner;
            this.excludeSender = excludeSender;
            this.compressionLevel = compressionLevel;
            this.asyncCompress = asyncCompress;
            this.asyncTimeoutInSec = asyncTimeoutInSec;
            this.gatherStats = gatherStats;
        }

        public override RPCType rpcType => _type;
    }
}
