/*
 * Receives remote procedure calls for HeroIdentity through PurrNet. OnReceivedRpc maps an integer
 * id to the handler with the same number. Each handler for ids 20 through 31 first rebuilds that
 * call's signature and passes the packet data through RPCModule.PostProcessRpc. It then checks the
 * packet with ValidateReceivingRPC, reads the arguments from the packer in a fixed order and calls
 * the matching _Original_ method. Target RPC handlers take the receiving player from
 * base.localPlayerForced, not from the packet. When validation fails, nothing is read and no
 * method runs.
 */
using System;
using System.Runtime.CompilerServices;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Transports;
using UnityEngine;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace Server
{
    public partial class HeroIdentity
    {
        /// <summary>
        /// Handles ApplyOwnerStateSnapshotTargetRpc. After validation it reads a HeroIdentity
        /// followed by inventory, equipment, status, quest and buff snapshots. It passes them, with
        /// the local player id first, to ApplyOwnerStateSnapshotTargetRpc_Original_20.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_20(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            // The signature is rebuilt on every call and stored on info before validation, so
            // ValidateReceivingRPC checks the packet against this handler's own RPC type, channel
            // and method name. MakeWithTarget also records base.localPlayerForced as the target
            // through PlayerID.GetNullable.
            info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, true, false, false, true, false, "ApplyOwnerStateSnapshotTargetRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour), global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), (System.Collections.Generic.IEnumerable<global::PurrNet.PlayerID>)null, (System.Collections.Generic.IList<global::PurrNet.PlayerID>)null);
            var data = packet.data;
            // data is passed by ref, so the packer taken on the next line comes from whatever
            // PostProcessRpc leaves in data, not necessarily from packet.data as it arrived.
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            // Left unassigned here; it is set only inside the validated branch, which is also the
            // only place it is read.
            global::PurrNet.PlayerID targetLocalPlayerId_local;
            // These locals start at default so they hold defined values even though they are
            // filled only when validation passes.
            HeroIdentity p_0_local = default;
            InventorySnapshot p_1_local = default;
            EquipmentSnapshot p_2_local = default;
            StatusSnapshot p_3_local = default;
            QuestSnapshot p_4_local = default;
            BuffSnapshot p_5_local = default;
            // When validation returns false the handler returns without touching the packer or
            // calling the method, and the defaults above go unused.
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // The target player is not carried in the packet; the receiver supplies its own
                // local player id, the same value recorded in the signature above.
                targetLocalPlayerId_local = base.localPlayerForced;
                // All reads draw sequentially from one packer, so their order must match the order
                // the arguments were written. Swapping two reads of the same type would silently
                // assign values to the wrong parameters, and a type mismatch would misread every
                // field after it.
                Packer<HeroIdentity>.Read(packer, ref p_0_local);
                Packer<InventorySnapshot>.Read(packer, ref p_1_local);
                Packer<EquipmentSnapshot>.Read(packer, ref p_2_local);
                Packer<StatusSnapshot>.Read(packer, ref p_3_local);
                Packer<QuestSnapshot>.Read(packer, ref p_4_local);
                Packer<BuffSnapshot>.Read(packer, ref p_5_local);
                ApplyOwnerStateSnapshotTargetRpc_Original_20(targetLocalPlayerId_local, p_0_local, p_1_local, p_2_local, p_3_local, p_4_local, p_5_local);
            }
        }
        
        /// <summary>
        /// Handles RequestRegenTickServerRpc, which carries no arguments: if validation passes, the
        /// call follows at once and the packer obtained below is never read.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_21(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            // Server RPC signatures are built with Make and no target. The second boolean flag
            // here differs from the one used by the handlers for ids 24 through 29, so a signature
            // copied between handlers must keep the flags of its own method.
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestRegenTickServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // Unlike the handlers for ids 24 through 29, this one does not forward info, so
                // the invoked method does not receive it.
                RequestRegenTickServerRpc_Original_21();
            }
        }
        
        /// <summary>
        /// Handles RequestUseConsumableServerRpc with a single int slot index read from the packet.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_22(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestUseConsumableServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            int slotIndex_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // The slot index is forwarded exactly as read; this handler applies no bounds, so
                // any int, including a negative one, reaches
                // RequestUseConsumableServerRpc_Original_22.
                global::PurrNet.Packing.Packer<int>.Read(packer, ref slotIndex_local);
                RequestUseConsumableServerRpc_Original_22(slotIndex_local);
            }
        }
        
        /// <summary>
        /// Handles RequestLevelUpApplyServerRpc; it passes neither arguments nor info, so whether
        /// the call runs depends only on validation.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_23(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, true, false, false, false, "RequestLevelUpApplyServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                RequestLevelUpApplyServerRpc_Original_23();
            }
        }
        
        /// <summary>
        /// Handles RequestDebugProgressGrantServerRpc, reading copies then xpMultiplier, both int,
        /// and forwarding them with info. A payload written as copies 3 then xpMultiplier 2 arrives
        /// as copies_local 3 and xpMultiplier_local 2. Reversing the two reads would swap them,
        /// since both are int and nothing in the stream tells them apart.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_24(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugProgressGrantServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            int copies_local = default;
            int xpMultiplier_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                global::PurrNet.Packing.Packer<int>.Read(packer, ref copies_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref xpMultiplier_local);
                // info is assigned to a local and passed as the last argument. It is taken after
                // compileTimeSignature was set above, so the invoked method sees this handler's
                // signature in it.
                var info_local = info;
                RequestDebugProgressGrantServerRpc_Original_24(copies_local, xpMultiplier_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles RequestDebugInventoryGrantServerRpc: item id first, then copies, both int, then
        /// info as the last argument.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_25(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugInventoryGrantServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            int itemId_local = default;
            int copies_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // Item id and copies are both int, so only the order of these two reads decides
                // which value becomes which parameter.
                global::PurrNet.Packing.Packer<int>.Read(packer, ref itemId_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref copies_local);
                var info_local = info;
                RequestDebugInventoryGrantServerRpc_Original_25(itemId_local, copies_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles RequestDebugTeleportServerRpc with one Game.Locations.TeleportType argument plus
        /// info.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_26(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestDebugTeleportServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            global::Game.Locations.TeleportType teleportType_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // The enum is read through its own Packer<TeleportType>, so its encoding is
                // whatever that packer defines. This handler passes on any value read, whether or
                // not it is a named member of the enum.
                global::PurrNet.Packing.Packer<global::Game.Locations.TeleportType>.Read(packer, ref teleportType_local);
                var info_local = info;
                RequestDebugTeleportServerRpc_Original_26(teleportType_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles RequestLearnSkillServerRpc: one int skill id plus info, passed to
        /// RequestLearnSkillServerRpc_Original_27.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_27(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestLearnSkillServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            int skillId_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                global::PurrNet.Packing.Packer<int>.Read(packer, ref skillId_local);
                var info_local = info;
                RequestLearnSkillServerRpc_Original_27(skillId_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles RequestUpgradeSkillServerRpc, with the same payload shape as id 27 (one int
        /// skill id plus info). For identical bytes, only the id chosen in OnReceivedRpc decides
        /// whether learning or upgrading runs.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_28(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestUpgradeSkillServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            int skillId_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                global::PurrNet.Packing.Packer<int>.Read(packer, ref skillId_local);
                var info_local = info;
                RequestUpgradeSkillServerRpc_Original_28(skillId_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles RequestUpgradeBaseStatServerRpc: a byte stat index, then an int target value,
        /// plus info.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_29(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.Make(global::PurrNet.RPCType.ServerRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, false, false, "RequestUpgradeBaseStatServerRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour));
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            byte statIndex_local = default;
            int targetValue_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // Because the index is read through Packer<byte>, it is confined to 0 to 255
                // before the method sees it. The int target value that follows has no such limit
                // in this handler.
                global::PurrNet.Packing.Packer<byte>.Read(packer, ref statIndex_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref targetValue_local);
                var info_local = info;
                RequestUpgradeBaseStatServerRpc_Original_29(statIndex_local, targetValue_local, info_local);
            }
        }
        
        /// <summary>
        /// Handles ApplyProgressRewardTargetRpc: seven ints and then two bools, passed with the
        /// local player id to ApplyProgressRewardTargetRpc_Original_30.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_30(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressRewardTargetRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour), global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), (System.Collections.Generic.IEnumerable<global::PurrNet.PlayerID>)null, (System.Collections.Generic.IList<global::PurrNet.PlayerID>)null);
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            global::PurrNet.PlayerID targetLocalPlayerId_local;
            int levelUps_local = default;
            int xpGranted_local = default;
            int itemId_local = default;
            int itemCopies_local = default;
            int totalLevel_local = default;
            int xp_local = default;
            int baseXpCap_local = default;
            bool showXpFeedback_local = default;
            bool showLevelUps_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                // Every int here shares a type, so position alone links each value to its
                // parameter. For example, a stream carrying 1, 250, 0, 0, 12, 40, 100 yields
                // levelUps 1, xpGranted 250, itemId 0, itemCopies 0, totalLevel 12, xp 40 and
                // baseXpCap 100.
                targetLocalPlayerId_local = base.localPlayerForced;
                global::PurrNet.Packing.Packer<int>.Read(packer, ref levelUps_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref xpGranted_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref itemId_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref itemCopies_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref totalLevel_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref xp_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref baseXpCap_local);
                // The two bools are read only after all seven ints; reading them earlier would
                // consume bytes that belong to the int fields.
                global::PurrNet.Packing.Packer<bool>.Read(packer, ref showXpFeedback_local);
                global::PurrNet.Packing.Packer<bool>.Read(packer, ref showLevelUps_local);
                ApplyProgressRewardTargetRpc_Original_30(targetLocalPlayerId_local, levelUps_local, xpGranted_local, itemId_local, itemCopies_local, totalLevel_local, xp_local, baseXpCap_local, showXpFeedback_local, showLevelUps_local);
            }
        }
        
        /// <summary>
        /// Handles ApplyProgressionSnapshotTargetRpc: eight ints, a byte, an int, a bool and a
        /// string, read in that order and passed with the local player id.
        /// </summary>
        [UnityEngine.Scripting.PreserveAttribute]
        public void HandleRPCGenerated_31(global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            info.compileTimeSignature = global::PurrNet.RPCSignature.MakeWithTarget(global::PurrNet.RPCType.TargetRPC, global::PurrNet.Transports.Channel.ReliableOrdered, false, false, false, true, false, "ApplyProgressionSnapshotTargetRpc", false, 5f, default(global::PurrNet.CompressionLevel), false, false, default(global::PurrNet.Transports.MTUBehaviour), global::PurrNet.PlayerID.GetNullable(base.localPlayerForced), (System.Collections.Generic.IEnumerable<global::PurrNet.PlayerID>)null, (System.Collections.Generic.IList<global::PurrNet.PlayerID>)null);
            var data = packet.data;
            global::PurrNet.Modules.RPCModule.PostProcessRpc(info, ref data);
            var packer = data.packer;
            
            global::PurrNet.PlayerID targetLocalPlayerId_local;
            int level_local = default;
            int totalLevel_local = default;
            int xp_local = default;
            int xpToNext_local = default;
            int hp_local = default;
            int mp_local = default;
            int statPoints_local = default;
            int statPointsSpent_local = default;
            byte eventMapId_local = default;
            int questId_local = default;
            bool hasQuest_local = default;
            string questObjectives_local = default;
            if (ValidateReceivingRPC<global::PurrNet.RPCPacket>(info, info.compileTimeSignature, packet, asServer, 0u, false))
            {
                targetLocalPlayerId_local = base.localPlayerForced;
                // The first eight reads are all int, so as in id 30, their order is the only thing
                // that maps each value, from level through statPointsSpent, to the right
                // parameter.
                global::PurrNet.Packing.Packer<int>.Read(packer, ref level_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref totalLevel_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref xp_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref xpToNext_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref hp_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref mp_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref statPoints_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref statPointsSpent_local);
                // eventMapId is a byte sitting between int fields; its read must stay at this
                // position so the following questId read starts where the sender wrote it.
                global::PurrNet.Packing.Packer<byte>.Read(packer, ref eventMapId_local);
                global::PurrNet.Packing.Packer<int>.Read(packer, ref questId_local);
                // This handler does not link hasQuest to questObjectives; both are passed on
                // exactly as received, whatever their combination.
                global::PurrNet.Packing.Packer<bool>.Read(packer, ref hasQuest_local);
                // The string is the final field, so its length cannot shift any other read in this
                // handler.
                global::PurrNet.Packing.Packer<string>.Read(packer, ref questObjectives_local);
                ApplyProgressionSnapshotTargetRpc_Original_31(targetLocalPlayerId_local, level_local, totalLevel_local, xp_local, xpToNext_local, hp_local, mp_local, statPoints_local, statPointsSpent_local, eventMapId_local, questId_local, hasQuest_local, questObjectives_local);
            }
        }
        
        /// <summary>
        /// Routes a received RPC by numeric id: each id from 0 through 31 goes to the
        /// HandleRPCGenerated_ method with the same number and then returns, so at most one handler
        /// runs per packet.
        /// </summary>
        public override void OnReceivedRpc(int id, global::PurrNet.RPCPacket packet, global::PurrNet.RPCInfo info, bool asServer)
        {
            // Each check returns on a match, so order affects only speed, not the result. The id
            // must equal the handler's number, or a packet would be decoded with another method's
            // argument layout.
            if (id == 0)
            {
                HandleRPCGenerated_0(packet, info, asServer);
                return;
            }
            if (id == 1)
            {
                HandleRPCGenerated_1(packet, info, asServer);
                return;
            }
            if (id == 2)
            {
                HandleRPCGenerated_2(packet, info, asServer);
                return;
            }
            if (id == 3)
            {
                HandleRPCGenerated_3(packet, info, asServer);
                return;
            }
            if (id == 4)
            {
                HandleRPCGenerated_4(packet, info, asServer);
                return;
            }
            if (id == 5)
            {
                HandleRPCGenerated_5(packet, info, asServer);
                return;
            }
            if (id == 6)
            {
                HandleRPCGenerated_6(packet, info, asServer);
                return;
            }
            if (id == 7)
            {
                HandleRPCGenerated_7(packet, info, asServer);
                return;
            }
            if (id == 8)
            {
                HandleRPCGenerated_8(packet, info, asServer);
                return;
            }
            if (id == 9)
            {
                HandleRPCGenerated_9(packet, info, asServer);
                return;
            }
            if (id == 10)
            {
                HandleRPCGenerated_10(packet, info, asServer);
                return;
            }
            if (id == 11)
            {
                HandleRPCGenerated_11(packet, info, asServer);
                return;
            }
            if (id == 12)
            {
                HandleRPCGenerated_12(packet, info, asServer);
                return;
            }
            if (id == 13)
            {
                HandleRPCGenerated_13(packet, info, asServer);
                return;
            }
            if (id == 14)
            {
                HandleRPCGenerated_14(packet, info, asServer);
                return;
            }
            if (id == 15)
            {
                HandleRPCGenerated_15(packet, info, asServer);
                return;
            }
            if (id == 16)
            {
                HandleRPCGenerated_16(packet, info, asServer);
                return;
            }
            if (id == 17)
            {
                HandleRPCGenerated_17(packet, info, asServer);
                return;
            }
            if (id == 18)
            {
                HandleRPCGenerated_18(packet, info, asServer);
                return;
            }
            if (id == 19)
            {
                HandleRPCGenerated_19(packet, info, asServer);
                return;
            }
            if (id == 20)
            {
                HandleRPCGenerated_20(packet, info, asServer);
                return;
            }
            if (id == 21)
            {
                HandleRPCGenerated_21(packet, info, asServer);
                return;
            }
            if (id == 22)
            {
                HandleRPCGenerated_22(packet, info, asServer);
                return;
            }
            if (id == 23)
            {
                HandleRPCGenerated_23(packet, info, asServer);
                return;
            }
            if (id == 24)
            {
                HandleRPCGenerated_24(packet, info, asServer);
                return;
            }
            if (id == 25)
            {
                HandleRPCGenerated_25(packet, info, asServer);
                return;
            }
            if (id == 26)
            {
                HandleRPCGenerated_26(packet, info, asServer);
                return;
            }
            if (id == 27)
            {
                HandleRPCGenerated_27(packet, info, asServer);
                return;
            }
            if (id == 28)
            {
                HandleRPCGenerated_28(packet, info, asServer);
                return;
            }
            if (id == 29)
            {
                HandleRPCGenerated_29(packet, info, asServer);
                return;
            }
            if (id == 30)
            {
                HandleRPCGenerated_30(packet, info, asServer);
                return;
            }
            if (id == 31)
            {
                HandleRPCGenerated_31(packet, info, asServer);
                return;
            }
            // Any id not matched above, including negative values and values above 31, is passed
            // unchanged to the base class implementation.
            base.OnReceivedRpc(id, packet, info, asServer);
        }
    }
}
