// Stand-in for what PurrNet's weaver generates into each RPC method: the first call of a woven RPC
// (see stubs/Weaver) decides where the body runs, packs the arguments (Packer<T>) for a peer in
// another process, and runs received calls.
//
// Where a body runs:
// - ServerRpc: on a client connected over a socket it is sent to the server (and runs here too only
//   with runLocally); the server runs it with RPCInfo.sender set to that client, as that client
//   (RPCContext), after the ownership check the attribute asks for.
// - ObserversRpc, on the server: sent to each remote player that has the object (static: to every
//   remote player); it runs on the server too with runLocally, or when a client shares the server's
//   process (host mode, in-memory clients). The last call of a bufferLast one also reaches the
//   players that get the object later.
// - TargetRpc, on the server: sent to its target players (its first parameter) that are remote; it
//   runs here with runLocally, or when a target is not remote and a client shares the process.
// - Anything else (no network, a server's own ServerRpc, a call in a process that holds server and
//   clients) runs on the spot, as an unwoven call does; RPCContext.As keeps its meaning there.
using System;
using System.Collections.Generic;
using System.Reflection;
using PurrNet.Packing;
using UnityEngine;

namespace PurrNet.Modules
{
    public static class RpcWeaving
    {
        private sealed class RpcMethod
        {
            public MethodInfo method;
            public RpcAttributeBase attribute;
            public RPCType type;
            public ParameterInfo[] parameters;
            public int targetIndex = -1;
            public string assembly;
            public int token;
        }

        private static readonly Dictionary<IntPtr, RpcMethod> s_ByHandle = new Dictionary<IntPtr, RpcMethod>();
        private static readonly Dictionary<(string, int), RpcMethod> s_ByToken = new Dictionary<(string, int), RpcMethod>();
        // The method whose received call is being invoked: its first Route lets the body run.
        [ThreadStatic] private static IntPtr s_Receiving;

        /// <summary>True when the body of <paramref name="method"/> runs here, now.</summary>
        public static bool Route(object self, RuntimeMethodHandle method, object[] args)
        {
            if (s_Receiving != IntPtr.Zero && s_Receiving == method.Value)
            {
                s_Receiving = IntPtr.Zero;
                return true;
            }
            var rpc = Get(method);
            if (rpc == null)
                return true;
            var identity = self as NetworkIdentity;
            var manager = identity != null ? identity.networkManager : NetworkManager.main;
            if (manager == null)
                return true;
            bool runLocally = rpc.attribute.runLocally;

            if (rpc.type == RPCType.ServerRPC)
            {
                if (manager.isServer || !manager.isRemoteClient)
                    return true;
                var message = manager.isClient ? Pack(rpc, identity, args) : null;
                if (message != null)
                {
                    NetworkManager.Trace($"client: {rpc.method.DeclaringType.Name}.{rpc.method.Name} to the server");
                    manager.SendRpcToServer(message);
                }
                else if (!manager.isClient)
                    Debug.LogWarning($"[PurrNet] {rpc.method.Name}: the client is not connected yet; the call is dropped.", identity);
                return runLocally;
            }

            if (!manager.isServer)
            {
                // Observers and target RPCs come from the server; a client of another process's server drops them.
                if (manager.isRemoteClient && rpc.attribute.requireServer)
                    return runLocally;
                return true;
            }

            var targets = new List<PlayerID>();
            bool anyLocalTarget = false;
            if (rpc.type == RPCType.TargetRPC)
            {
                foreach (var target in Targets(rpc, args))
                {
                    if (manager.IsRemotePlayer(target))
                        targets.Add(target);
                    else
                        anyLocalTarget = true;
                }
            }
            else
            {
                var sender = RPCContext.CurrentSender;
                foreach (var player in identity != null ? (IEnumerable<PlayerID>)identity._sentTo : manager.players)
                {
                    if (!manager.IsRemotePlayer(player))
                        continue;
                    if (rpc.attribute.excludeOwner && identity != null && identity.owner == player)
                        continue;
                    if (rpc.attribute.excludeSender && player == sender)
                        continue;
                    targets.Add(player);
                }
                anyLocalTarget = true;
            }
            // Called while the object spawns (OnSpawned(true)): no one has it yet, so the call goes
            // with the spawn to those that get it now.
            bool spawning = identity != null && identity._spawnRpcs != null;
            if (targets.Count > 0 || spawning || rpc.attribute.bufferLast && identity != null)
            {
                var message = Pack(rpc, identity, args);
                if (message == null)
                    return runLocally;
                if (spawning)
                {
                    if (rpc.type == RPCType.TargetRPC)
                        foreach (var target in targets)
                            identity._spawnRpcs.Add((message, target, false));
                    else
                        identity._spawnRpcs.Add((message, null, rpc.attribute.excludeOwner));
                    targets.Clear();
                }
                // The last call of a bufferLast RPC reaches players that get the object later.
                if (rpc.attribute.bufferLast && identity != null)
                    identity._bufferedRpcs[rpc.token] = message;
                foreach (var target in targets)
                    manager.SendToPlayer(target, message);
            }
            return runLocally || anyLocalTarget && manager.HasLocalClient;
        }

        private static IEnumerable<PlayerID> Targets(RpcMethod rpc, object[] args)
        {
            if (rpc.targetIndex < 0)
                yield break;
            switch (args[rpc.targetIndex])
            {
                case PlayerID player:
                    yield return player;
                    break;
                case IEnumerable<PlayerID> players:
                    foreach (var player in new List<PlayerID>(players))
                        yield return player;
                    break;
            }
        }

        private static RpcMethod Get(RuntimeMethodHandle handle)
        {
            lock (s_ByHandle)
            {
                if (s_ByHandle.TryGetValue(handle.Value, out var known))
                    return known;
                var method = MethodBase.GetMethodFromHandle(handle) as MethodInfo;
                var attribute = method?.GetCustomAttribute<RpcAttributeBase>(true);
                RpcMethod rpc = null;
                if (attribute != null)
                {
                    rpc = new RpcMethod
                    {
                        method = method,
                        attribute = attribute,
                        type = attribute.rpcType,
                        parameters = method.GetParameters(),
                        assembly = method.Module.Assembly.GetName().Name,
                        token = method.MetadataToken,
                    };
                    if (rpc.type == RPCType.TargetRPC && rpc.parameters.Length > 0)
                    {
                        var first = rpc.parameters[0].ParameterType;
                        if (first == typeof(PlayerID) || typeof(IEnumerable<PlayerID>).IsAssignableFrom(first))
                            rpc.targetIndex = 0;
                    }
                    s_ByToken[(rpc.assembly, rpc.token)] = rpc;
                }
                s_ByHandle[handle.Value] = rpc;
                return rpc;
            }
        }

        private static RpcMethod Resolve(string assemblyName, int token)
        {
            lock (s_ByHandle)
            {
                if (s_ByToken.TryGetValue((assemblyName, token), out var known))
                    return known;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GetName().Name != assemblyName)
                    continue;
                try
                {
                    var method = assembly.ManifestModule.ResolveMethod(token);
                    if (method != null)
                        return Get(method.MethodHandle);
                }
                catch (ArgumentException)
                {
                }
            }
            return null;
        }

        // ---- the wire ------------------------------------------------------------------------

        // The call as a message: the method, the identity it is called on, the arguments.
        private static byte[] Pack(RpcMethod rpc, NetworkIdentity identity, object[] args)
        {
            if (identity != null && !identity.id.HasValue)
            {
                Debug.LogWarning($"[PurrNet] {rpc.method.Name}: {identity.name} is not spawned; the call is not sent.", identity);
                return null;
            }
            using var writer = NetworkManager.BeginRpc();
            writer.Write(rpc.assembly);
            writer.Write(rpc.token);
            writer.WriteBit(identity != null);
            if (identity != null)
                writer.Write(identity.id.Value);
            for (int i = 0; i < rpc.parameters.Length; i++)
            {
                var type = rpc.parameters[i].ParameterType;
                if (type == typeof(RPCInfo))
                    continue;
                Packer.Write(writer, type, args[i]);
            }
            return writer.ToArray();
        }

        /// <summary>A call that came over the wire: the server receives ServerRpcs from <paramref name="sender"/>, a client the others from the server.</summary>
        internal static void Receive(NetworkManager manager, BitPacker reader, PlayerID sender, bool asServer)
        {
            string assemblyName = reader.Read<string>();
            int token = reader.Read<int>();
            var rpc = Resolve(assemblyName, token);
            if (rpc == null)
            {
                Debug.LogWarning($"[PurrNet] Received an RPC this build does not have ({assemblyName} {token}).", manager);
                return;
            }
            if ((rpc.type == RPCType.ServerRPC) != asServer)
            {
                Debug.LogWarning($"[PurrNet] {rpc.method.Name}: a {rpc.type} reached the {(asServer ? "server" : "client")}; ignored.", manager);
                return;
            }
            NetworkIdentity identity = null;
            if (reader.ReadBit())
            {
                var id = reader.Read<NetworkID>();
                identity = manager.FindSpawned(id);
                if (identity == null || !rpc.method.DeclaringType.IsInstanceOfType(identity))
                    return;
            }
            if (asServer && identity != null && rpc.attribute.requireOwnership && identity.owner != sender)
            {
                Debug.LogWarning($"[PurrNet] {rpc.method.Name}: sender {sender} does not own {identity.name}; ignored.", identity);
                return;
            }
            var info = new RPCInfo
            {
                manager = manager,
                asServer = asServer,
                sender = sender,
                compileTimeSignature = new RPCSignature
                {
                    type = rpc.type,
                    channel = rpc.attribute.channel,
                    runLocally = rpc.attribute.runLocally,
                    requireOwner = rpc.attribute.requireOwnership,
                    excludeSender = rpc.attribute.excludeSender,
                    requireServer = rpc.attribute.requireServer,
                    methodName = rpc.method.Name,
                },
            };
            var args = new object[rpc.parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var type = rpc.parameters[i].ParameterType;
                args[i] = type == typeof(RPCInfo) ? info : Packer.Read(reader, type);
            }
            NetworkManager.Trace($"{(asServer ? "server" : "client")}: {rpc.method.DeclaringType.Name}.{rpc.method.Name} from {sender}");
            var scope = asServer ? RPCContext.As(sender) : default(RPCContext.Scope?);
            s_Receiving = rpc.method.MethodHandle.Value;
            try
            {
                rpc.method.Invoke(identity, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, identity);
            }
            finally
            {
                s_Receiving = IntPtr.Zero;
                scope?.Dispose();
            }
        }
    }
}
