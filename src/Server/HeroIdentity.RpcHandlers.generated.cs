/*
 * Moves this hero's remote calls across the PurrNet network in both directions. Two sender methods
 * pack their arguments into a pooled stream, send the packet to one target player, and may then
 * run the matching _Original_30 or _Original_31 body on this machine. Twenty handlers,
 * HandleRPCGenerated_0 through _19, each follow the same steps: stamp the expected signature on
 * the incoming info, post-process the payload, check the call with ValidateReceivingRPC, and only
 * then unpack any arguments and call the _Original_ method with the same number suffix. The byte
 * layout is positional, so the field order a sender writes must match the order the receiving side
 * reads.
 */
using PurrNet;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Transports;

namespace Server
{
public partial class HeroIdentity : global::PurrNet.PlayerIdentity<HeroIdentity>
{
    /// <summary>
    /// Sends progression rewards to one player. Arguments are written in declaration order: seven
    /// ints (expReward through currentMp), then two bools. The receiving side has to read them back
    /// in that same sequence, because nothing in the payload names the fields. After the packet is
    /// sent and the stream freed, ApplyProgressRewardTargetRpc_Original_30 runs on this machine
    /// only when the signature says so.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void ApplyProgressRewardTargetRpc(global::PurrNet.PlayerID target, int expReward, int spReward, int playerLevel, int currentExp, int currentSp, int currentHp, int currentMp, bool leveledUp, bool showKillLog)
    {
        // The descriptor makes this a TargetRPC on the ReliableOrdered channel, with
        // MTUBehaviour.Frag for oversized payloads. PlayerID.GetNullable turns target into the
        // form MakeWithTarget takes, which addresses the send to that single player.
        var signature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressRewardTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(target), null, null);
        // The stream comes from RPCModule's allocator and goes back to it through FreeStream after
        // sending. FreeStream runs before the runLocally check, so the stream is released on both
        // the early-return path and the local-call path.
        var stream = global::PurrNet.Modules.RPCModule.AllocStream(false);

        // The packet is built from this object's id and sceneId plus the number 30, which matches
        // the suffix of ApplyProgressRewardTargetRpc_Original_30. BuildRawRPC receives the stream
        // before any argument is written to it.
        var packet = global::PurrNet.Modules.RPCModule.BuildRawRPC(this.id, this.sceneId, 30, stream);
        int expRewardValue = expReward;
        // Each argument is copied into a local and then written. For example, with expReward 100
        // and spReward 2 the payload begins with 100 and then 2. A reader that took spReward first
        // would get 100.
        global::PurrNet.Packing.Packer<int>.Write(stream, expRewardValue);
        int spRewardValue = spReward;
        global::PurrNet.Packing.Packer<int>.Write(stream, spRewardValue);
        int playerLevelValue = playerLevel;
        global::PurrNet.Packing.Packer<int>.Write(stream, playerLevelValue);
        int currentExpValue = currentExp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentExpValue);
        int currentSpValue = currentSp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentSpValue);
        int currentHpValue = currentHp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentHpValue);
        int currentMpValue = currentMp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentMpValue);
        bool leveledUpValue = leveledUp;
        // The two bools come last, after all seven ints, with leveledUp before showKillLog.
        global::PurrNet.Packing.Packer<bool>.Write(stream, leveledUpValue);
        bool showKillLogValue = showKillLog;
        global::PurrNet.Packing.Packer<bool>.Write(stream, showKillLogValue);

        // PreProcessRpc takes both the stream and packet.data by reference, so it can replace
        // either one before sending. It runs after every argument is written, so it works on the
        // complete payload. The receiving handlers undo it with PostProcessRpc.
        global::PurrNet.Modules.RPCModule.PreProcessRpc(signature, ref stream, ref packet.data);
        
        // base.SendRPC receives the finished packet together with the signature, and the signature
        // carries the target player.
        base.SendRPC(packet, signature);
        // The stream is not touched after this point. The local call below uses the method
        // parameters, not the stream.
        RPCModule.FreeStream(stream);

        // runLocally on the signature decides whether this machine also executes the body; when it
        // is false, the method ends once the packet is sent.
        if (!signature.runLocally)
            return;

        // The ints are passed straight through, while the two bools go through Packer.Copy before
        // reaching ApplyProgressRewardTargetRpc_Original_30.
        ApplyProgressRewardTargetRpc_Original_30(target, expReward, spReward, playerLevel, currentExp, currentSp, currentHp, currentMp, global::PurrNet.Packing.Packer.Copy(ref leveledUp), global::PurrNet.Packing.Packer.Copy(ref showKillLog));
    }
    /// <summary>
    /// Sends a full progression snapshot to one player under packet number 31. The layout is: five
    /// ints for level, exp, sp, hp and mp; three ints for skillId, skillLevel and spentSp; one byte
    /// for baseStatType; an int for baseStatLevel; a bool; and finally the traceReason string. A
    /// reader must consume these in exactly this order and must read the byte as a byte, not as an
    /// int.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void ApplyProgressionSnapshotTargetRpc(global::PurrNet.PlayerID target, int playerLevel, int currentExp, int currentSp, int currentHp, int currentMp, int skillId, int skillLevel, int spentSp, byte baseStatType, int baseStatLevel, bool leveledUp, string traceReason)
    {
        // The flags, channel and fragmentation setting are the same as in the reward sender and
        // only the name differs, so this call is also addressed to the player passed as target.
        var signature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressionSnapshotTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(target), null, null);
        var stream = global::PurrNet.Modules.RPCModule.AllocStream(false);

        // 31 matches the suffix of ApplyProgressionSnapshotTargetRpc_Original_31, while the reward
        // sender uses 30.
        var packet = global::PurrNet.Modules.RPCModule.BuildRawRPC(this.id, this.sceneId, 31, stream);
        int playerLevelValue = playerLevel;
        global::PurrNet.Packing.Packer<int>.Write(stream, playerLevelValue);
        int currentExpValue = currentExp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentExpValue);
        int currentSpValue = currentSp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentSpValue);
        int currentHpValue = currentHp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentHpValue);
        int currentMpValue = currentMp;
        global::PurrNet.Packing.Packer<int>.Write(stream, currentMpValue);
        int skillIdValue = skillId;
        global::PurrNet.Packing.Packer<int>.Write(stream, skillIdValue);
        int skillLevelValue = skillLevel;
        global::PurrNet.Packing.Packer<int>.Write(stream, skillLevelValue);
        int spentSpValue = spentSp;
        global::PurrNet.Packing.Packer<int>.Write(stream, spentSpValue);
        byte baseStatTypeValue = baseStatType;
        // baseStatType is the only one-byte field in this payload; it sits between spentSp and
        // baseStatLevel.
        global::PurrNet.Packing.Packer<byte>.Write(stream, baseStatTypeValue);
        int baseStatLevelValue = baseStatLevel;
        global::PurrNet.Packing.Packer<int>.Write(stream, baseStatLevelValue);
        bool leveledUpValue = leveledUp;
        global::PurrNet.Packing.Packer<bool>.Write(stream, leveledUpValue);
        string traceReasonValue = traceReason;
        // traceReason is the last field and the only string, written after every fixed-size value.
        global::PurrNet.Packing.Packer<string>.Write(stream, traceReasonValue);

        // As in the reward sender, payload processing runs only once all fields are in the stream.
        global::PurrNet.Modules.RPCModule.PreProcessRpc(signature, ref stream, ref packet.data);
        
        base.SendRPC(packet, signature);
        // FreeStream again comes before the runLocally check, so the stream is released whether or
        // not the local body runs.
        RPCModule.FreeStream(stream);

        if (!signature.runLocally)
            return;

        // leveledUp and traceReason both pass through Packer.Copy, while the ints and the byte are
        // passed unchanged.
        ApplyProgressionSnapshotTargetRpc_Original_31(target, playerLevel, currentExp, currentSp, currentHp, currentMp, skillId, skillLevel, spentSp, baseStatType, baseStatLevel, global::PurrNet.Packing.Packer.Copy(ref leveledUp), global::PurrNet.Packing.Packer.Copy(ref traceReason));
    }
    /// <summary>
    /// Receives ApplyPvpPresentationObserversRpc. It reads a byte, three ints and a long, in that
    /// order, and forwards them to ApplyPvpPresentationObserversRpc_Original_0. The handlers below
    /// repeat this sequence and differ only in signature, fields and the method they call.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_0(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        // The descriptor records the kind of call this handler expects, here an ObserversRPC on
        // ReliableOrdered. It is stored on info first because ValidateReceivingRPC is later given
        // info.compileTimeSignature for its check.
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, true, true, false, "ApplyPvpPresentationObserversRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        // PostProcessRpc works on this local reader by reference, and every read below goes
        // through its packer.
        var reader = packet.data;
        // Undoes what PreProcessRpc did on the sending side, and has to run before any field is
        // read.
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        // The locals start at their defaults. If validation fails, nothing is read into them and
        // they are never used.
        byte target = default;
        int expReward = default;
        int spReward = default;
        int livePlayerCount = default;
        long nowUnixMs = default;
        
        // The check gets the expected signature, the packet, asServer and 0u. When it returns
        // false the handler does nothing else: no bytes are read and the body never runs.
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The read order mirrors the send order: the target byte, expReward, spReward,
            // livePlayerCount, then nowUnixMs as a 64-bit long.
            global::PurrNet.Packing.Packer<byte>.Read(packer, ref target);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref expReward);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref spReward);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref livePlayerCount);
            global::PurrNet.Packing.Packer<long>.Read(packer, ref nowUnixMs);
        // This call is reached only after every field has been read.
        ApplyPvpPresentationObserversRpc_Original_0(target, expReward, spReward, livePlayerCount, nowUnixMs);
        }
    }
    /// <summary>
    /// Receives RpcSendPlayerName, a ServerRPC carrying a single string, and passes it to
    /// RpcSendPlayerName_Original_1.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_1(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RpcSendPlayerName", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        string name = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The string is forwarded exactly as read, with no checks in this handler.
            global::PurrNet.Packing.Packer<string>.Read(packer, ref name);
            RpcSendPlayerName_Original_1(name);
        }
    }
    /// <summary>
    /// Receives RpcSyncPlayerPresentation as an ObserversRPC: an int avatarVersion followed by the
    /// string packagedAvatarBase64.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_2(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, true, true, false, "RpcSyncPlayerPresentation", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        int avatarVersion = default;
        string packagedAvatarBase64 = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The int is read before the string because it was written first; swapping the two
            // reads would misread the string's bytes.
            global::PurrNet.Packing.Packer<int>.Read(packer, ref avatarVersion);
            global::PurrNet.Packing.Packer<string>.Read(packer, ref packagedAvatarBase64);
        RpcSyncPlayerPresentation_Original_2(avatarVersion, packagedAvatarBase64);
        }
    }
    /// <summary>
    /// Receives RpcSyncTradePresentation: a byte transactionId, the string tradeStatusText and a
    /// uint peerPlayerId, in that order.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_3(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, true, true, false, "RpcSyncTradePresentation", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        byte transactionId = default;
        string tradeStatusText = default;
        uint peerPlayerId = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The byte, string and uint packers each read their own encoding, so the types must
            // match the sender as well as the order.
            global::PurrNet.Packing.Packer<byte>.Read(packer, ref transactionId);
            global::PurrNet.Packing.Packer<string>.Read(packer, ref tradeStatusText);
            global::PurrNet.Packing.Packer<uint>.Read(packer, ref peerPlayerId);
        RpcSyncTradePresentation_Original_3(transactionId, tradeStatusText, peerPlayerId);
        }
    }
    /// <summary>
    /// Receives RequestPremiumSubscriptionServerRpc, a ServerRPC carrying one long,
    /// clientRequestedAtUnixMs.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_4(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestPremiumSubscriptionServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        long clientRequestedAtUnixMs = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The long is read before serverContext is taken from info.
            global::PurrNet.Packing.Packer<long>.Read(packer, ref clientRequestedAtUnixMs);
            // The body gets the RPCInfo for this call, including the compileTimeSignature set
            // above, as serverContext alongside the timestamp.
            var serverContext = info;
        RequestPremiumSubscriptionServerRpc_Original_4(clientRequestedAtUnixMs, serverContext);
        }
    }
    /// <summary>
    /// Receives RequestActionBarUseServerRpc: two ints (slotIndex, actionType), then two uints
    /// (sceneActorId, localPresentationId), plus the call's info as serverContext.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_5(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarUseServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        int slotIndex = default;
        int actionType = default;
        uint sceneActorId = default;
        uint localPresentationId = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The ints are read before the uints, matching the order in which they were written.
            global::PurrNet.Packing.Packer<int>.Read(packer, ref slotIndex);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref actionType);
            global::PurrNet.Packing.Packer<uint>.Read(packer, ref sceneActorId);
            global::PurrNet.Packing.Packer<uint>.Read(packer, ref localPresentationId);
            // Each ServerRPC handler here that passes context does it the same way, copying info
            // into serverContext just before the call.
            var serverContext = info;
        RequestActionBarUseServerRpc_Original_5(slotIndex, actionType, sceneActorId, localPresentationId, serverContext);
        }
    }
    /// <summary>
    /// Receives RequestActionBarConsumableUseServerRpc with an int slotIndex and a uint
    /// sceneActorId, and forwards both along with the call's info.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_6(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarConsumableUseServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        int slotIndex = default;
        uint sceneActorId = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            global::PurrNet.Packing.Packer<int>.Read(packer, ref slotIndex);
            global::PurrNet.Packing.Packer<uint>.Read(packer, ref sceneActorId);
            var serverContext = info;
        RequestActionBarConsumableUseServerRpc_Original_6(slotIndex, sceneActorId, serverContext);
        }
    }
    /// <summary>
    /// Receives ApplyActionBarUseResultTargetRpc. Unlike the observer and server handlers, the
    /// target player is not in the payload: the handler takes it from base.localPlayerForced and
    /// reads only localPresentationId and accepted.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_7(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        // MakeWithTarget is given localPlayerForced, so the expected signature is addressed to the
        // local player.
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyActionBarUseResultTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        // target is set before validation and passed to the body unchanged; it is never read from
        // the stream.
        var target = base.localPlayerForced;
        uint localPresentationId = default;
        bool accepted = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // The uint is read before the bool, in the same order the sending side wrote them.
            global::PurrNet.Packing.Packer<uint>.Read(packer, ref localPresentationId);
            global::PurrNet.Packing.Packer<bool>.Read(packer, ref accepted);
        ApplyActionBarUseResultTargetRpc_Original_7(target, localPresentationId, accepted);
        }
    }
    /// <summary>
    /// Receives RequestActionBarSaveServerRpc with one string, account, and forwards it along with
    /// the call's info.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_8(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestActionBarSaveServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        string account = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            global::PurrNet.Packing.Packer<string>.Read(packer, ref account);
            var serverContext = info;
        RequestActionBarSaveServerRpc_Original_8(account, serverContext);
        }
    }
    /// <summary>
    /// Receives ApplyActionBarTargetRpc: target comes from base.localPlayerForced, and two strings,
    /// actionBarJson and then cooldownJson, come from the payload.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_9(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyActionBarTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        var target = base.localPlayerForced;
        string actionBarJson = default;
        string cooldownJson = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // Both fields are strings, so only their order tells them apart; reading them the
            // other way round would swap the action-bar data and the cooldown data.
            global::PurrNet.Packing.Packer<string>.Read(packer, ref actionBarJson);
            global::PurrNet.Packing.Packer<string>.Read(packer, ref cooldownJson);
        ApplyActionBarTargetRpc_Original_9(target, actionBarJson, cooldownJson);
        }
    }
    /// <summary>
    /// Receives RequestOwnerStateSnapshotServerRpc, which carries no arguments. The handler still
    /// post-processes and validates before calling the body with serverContext.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_10(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestOwnerStateSnapshotServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        
        // With no fields to read, validation is the only step between the packet and the call.
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            var serverContext = info;
        RequestOwnerStateSnapshotServerRpc_Original_10(serverContext);
        }
    }
    /// <summary>
    /// Receives ApplyAdminTeleportObserversRpc: a Vector3 requestedPosition followed by a
    /// Game.Locations.LocationsType value.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_11(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, false, true, false, "ApplyAdminTeleportObserversRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        UnityEngine.Vector3 requestedPosition = default;
        Game.Locations.LocationsType type = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // Packer<Vector3> and Packer<LocationsType> supply the encodings; the LocationsType
            // value is read second because it was written second.
            global::PurrNet.Packing.Packer<UnityEngine.Vector3>.Read(packer, ref requestedPosition);
            global::PurrNet.Packing.Packer<Game.Locations.LocationsType>.Read(packer, ref type);
        ApplyAdminTeleportObserversRpc_Original_11(requestedPosition, type);
        }
    }
    /// <summary>
    /// Receives RequestRebornServerRpc, which has no arguments; no context is passed to
    /// RequestRebornServerRpc_Original_12 either.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_12(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestRebornServerRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
        // Passing validation is the only condition for running the body.
        RequestRebornServerRpc_Original_12();
        }
    }
    /// <summary>
    /// Receives PeacefulZoneStateTargetRpc, addressed to the local player and carrying one bool.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_13(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, false, true, false, "PeacefulZoneStateTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        var target = base.localPlayerForced;
        bool isPeaceful = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // isPeaceful reaches the body only inside the validation branch, so its default false
            // value is never forwarded.
            global::PurrNet.Packing.Packer<bool>.Read(packer, ref isPeaceful);
        PeacefulZoneStateTargetRpc_Original_13(target, isPeaceful);
        }
    }
    /// <summary>
    /// Receives ClearKillerTargetLockTargetRpc: target comes from localPlayerForced, then two
    /// HeroIdentity values are read, owner first and attacker second.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_14(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ClearKillerTargetLockTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        var target = base.localPlayerForced;
        HeroIdentity owner = default;
        HeroIdentity attacker = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // HeroIdentity values go through Packer<HeroIdentity>, the same packer used in
            // handlers 15 and 18; how an identity is encoded is left to that packer.
            global::PurrNet.Packing.Packer<HeroIdentity>.Read(packer, ref owner);
            global::PurrNet.Packing.Packer<HeroIdentity>.Read(packer, ref attacker);
        ClearKillerTargetLockTargetRpc_Original_14(target, owner, attacker);
        }
    }
    /// <summary>
    /// Receives NotifyPvpKillObserversRpc, which carries victim and then attacker, both
    /// HeroIdentity.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_15(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, false, true, false, "NotifyPvpKillObserversRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        HeroIdentity victim = default;
        HeroIdentity attacker = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // Both fields have the same type, so order alone keeps them apart: victim is read
            // first.
            global::PurrNet.Packing.Packer<HeroIdentity>.Read(packer, ref victim);
            global::PurrNet.Packing.Packer<HeroIdentity>.Read(packer, ref attacker);
        NotifyPvpKillObserversRpc_Original_15(victim, attacker);
        }
    }
    /// <summary>
    /// Receives ApplyRebornObserversRpc: a Vector3 position, then five ints for experience penalty,
    /// stamina penalty, current hp, max hp and map number.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_16(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, false, true, false, "ApplyRebornObserversRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        UnityEngine.Vector3 position = default;
        int experiencePenalty = default;
        int staminaPenalty = default;
        int currentHp = default;
        int maxHp = default;
        int mapNumber = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // position comes first, and the five ints follow in the order of the locals declared
            // above.
            global::PurrNet.Packing.Packer<UnityEngine.Vector3>.Read(packer, ref position);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref experiencePenalty);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref staminaPenalty);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref currentHp);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref maxHp);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref mapNumber);
        ApplyRebornObserversRpc_Original_16(position, experiencePenalty, staminaPenalty, currentHp, maxHp, mapNumber);
        }
    }
    /// <summary>
    /// Receives RpcSyncVitals as an ObserversRPC carrying hp and mp as two ints.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_17(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        // The third argument is false here, while the other ObserversRPC descriptors in this set
        // pass true.
        info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ObserversRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, true, true, false, "RpcSyncVitals", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        int hp = default;
        int mp = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // hp is read before mp.
            global::PurrNet.Packing.Packer<int>.Read(packer, ref hp);
            global::PurrNet.Packing.Packer<int>.Read(packer, ref mp);
        RpcSyncVitals_Original_17(hp, mp);
        }
    }
    /// <summary>
    /// Receives RpcSyncBuffSnapshot: target comes from localPlayerForced, then a HeroIdentity
    /// owner, a BuffSnapshot and a bool showAlert are read.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_18(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "RpcSyncBuffSnapshot", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        var target = base.localPlayerForced;
        HeroIdentity owner = default;
        BuffSnapshot snapshot = default;
        bool showAlert = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            global::PurrNet.Packing.Packer<HeroIdentity>.Read(packer, ref owner);
            // BuffSnapshot has its own Packer entry that defines its layout. The bool after it
            // reads correctly only if that packer consumes exactly the bytes written for the
            // snapshot.
            global::PurrNet.Packing.Packer<BuffSnapshot>.Read(packer, ref snapshot);
            global::PurrNet.Packing.Packer<bool>.Read(packer, ref showAlert);
        RpcSyncBuffSnapshot_Original_18(target, owner, snapshot, showAlert);
        }
    }
    /// <summary>
    /// Receives SyncPremiumSubscriptionTargetRpc: the local player as target and one long,
    /// expiresAtUnixMs.
    /// </summary>
    [UnityEngine.Scripting.PreserveAttribute()]
    public void HandleRPCGenerated_19(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
    {
        info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "SyncPremiumSubscriptionTargetRpc", false, 5f, global::PurrNet.CompressionLevel.None, false, false, global::PurrNet.Transports.MTUBehaviour.Frag, global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), null, null);
        var reader = packet.data;
        RPCModule.PostProcessRpc(info, ref reader);
        var packer = reader.packer;
        var target = base.localPlayerForced;
        long expiresAtUnixMs = default;
        
        if (this.ValidateReceivingRPC(info, info.compileTimeSignature, packet, asServer, 0u, false))
        {
            // This is the only field; the body receives it together with target.
            global::PurrNet.Packing.Packer<long>.Read(packer, ref expiresAtUnixMs);
        SyncPremiumSubscriptionTargetRpc_Original_19(target, expiresAtUnixMs);
        }
    }
}
}
