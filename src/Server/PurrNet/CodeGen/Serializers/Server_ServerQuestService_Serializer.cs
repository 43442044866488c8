/*
 * Packs a ServerQuestService as eight values reached through its Purrnet_Get__ and Purrnet_Set__
 * methods. The eight are a Collider array, a quest catalog, item data, the inventory and bag
 * snapshot services, a quest progress service, a game event system and the network manager. Each
 * value is handed to Packer or DeltaPacker of its own type, so the inventory and bag snapshot
 * parts run through the serializers registered for them in the other files here. Write, Read,
 * WriteDelta and ReadDelta all visit the eight values in one fixed order, and the registration
 * method installs all four methods for the quest service type.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.SceneManagement;
using PurrNet.Pooling;
using UnityEngine;
using UnityEngine.Scripting;
using PurrNet;

namespace Server.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class Server_ServerQuestService_Serializer
    {
        /// <summary>
        /// A null quest service writes only its marker. Otherwise all eight values follow
        /// unconditionally, including the overlap buffer, whose packing is left to Packer of a
        /// Collider array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Server.ServerQuestService value)
        {
            if (!stream.WriteIsNull(value)) return;
            Packer<global::UnityEngine.Collider[]>.Write(stream, value.Purrnet_Get__questNpcOverlapBuffer());
            Packer<global::Game.Quest.QuestCatalog>.Write(stream, value.Purrnet_Get__questCatalog());
            Packer<global::Menu.ItemData>.Write(stream, value.Purrnet_Get__itemsData());
            // The inventory's own Write already packs a bag snapshot service, and the next line
            // packs this service's bag snapshot service directly. Bag snapshot data can therefore
            // appear twice in one write, once nested and once here.
            Packer<global::Server.ServerInventoryService>.Write(stream, value.Purrnet_Get__inventory());
            Packer<global::Server.ServerBagSnapshotService>.Write(stream, value.Purrnet_Get__bagSnapshots());
            Packer<global::Game.Quest.QuestProgressService>.Write(stream, value.Purrnet_Get__clientQuestProgress());
            Packer<global::Game.EventSystem.GameEventSystem>.Write(stream, value.Purrnet_Get__events());
            // NetworkManager is the last value. Any value added after it must be added at the same
            // place in Read, WriteDelta and ReadDelta.
            Packer<global::PurrNet.NetworkManager>.Write(stream, value.Purrnet_Get__networkManager());
        }

        /// <summary>
        /// Reads the eight values in Write's order, each into a local that starts at default and
        /// then goes to the matching setter. For a null service, only the marker is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Server.ServerQuestService value)
        {
            if(!stream.ReadIsNull(ref value)) return;
            // Like every value below, this one needs a local because Packer.Read takes a ref while
            // the getter and setter give none.
            global::UnityEngine.Collider[] _Sf__questNpcOverlapBuffer = default;
            Packer<global::UnityEngine.Collider[]>.Read(stream, ref _Sf__questNpcOverlapBuffer);
            value.Purrnet_Set__questNpcOverlapBuffer(_Sf__questNpcOverlapBuffer);
            global::Game.Quest.QuestCatalog _Sf__questCatalog = default;
            Packer<global::Game.Quest.QuestCatalog>.Read(stream, ref _Sf__questCatalog);
            value.Purrnet_Set__questCatalog(_Sf__questCatalog);
            global::Menu.ItemData _Sf__itemsData = default;
            Packer<global::Menu.ItemData>.Read(stream, ref _Sf__itemsData);
            value.Purrnet_Set__itemsData(_Sf__itemsData);
            // Reading the inventory recurses into the inventory serializer, which reads its own
            // nested bag snapshot service before the separate bag snapshot service below is read.
            global::Server.ServerInventoryService _Sf__inventory = default;
            Packer<global::Server.ServerInventoryService>.Read(stream, ref _Sf__inventory);
            value.Purrnet_Set__inventory(_Sf__inventory);
            global::Server.ServerBagSnapshotService _Sf__bagSnapshots = default;
            Packer<global::Server.ServerBagSnapshotService>.Read(stream, ref _Sf__bagSnapshots);
            value.Purrnet_Set__bagSnapshots(_Sf__bagSnapshots);
            global::Game.Quest.QuestProgressService _Sf__clientQuestProgress = default;
            Packer<global::Game.Quest.QuestProgressService>.Read(stream, ref _Sf__clientQuestProgress);
            value.Purrnet_Set__clientQuestProgress(_Sf__clientQuestProgress);
            global::Game.EventSystem.GameEventSystem _Sf__events = default;
            Packer<global::Game.EventSystem.GameEventSystem>.Read(stream, ref _Sf__events);
            value.Purrnet_Set__events(_Sf__events);
            global::PurrNet.NetworkManager _Sf__networkManager = default;
            Packer<global::PurrNet.NetworkManager>.Read(stream, ref _Sf__networkManager);
            value.Purrnet_Set__networkManager(_Sf__networkManager);
        }

        /// <summary>
        /// __isDelta starts false and every comparison is merged with |=. The result is therefore
        /// true if a null case set it or any of the eight WriteFunc calls reports a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Server.ServerQuestService oldValue, global::Server.ServerQuestService value)
        {
            var __deltaPosition = stream.AdvanceOneBitAndSet();
            bool __isDelta = default;
            if(!stream.HandleNullScenarios(oldValue, value, ref __isDelta)) return true;
            // The |= still evaluates each WriteFunc, so all eight deltas are written even after
            // one has changed, which keeps the stream aligned with ReadDelta's eight reads.
            __isDelta |= DeltaPacker<global::UnityEngine.Collider[]>.WriteFunc(stream, oldValue.Purrnet_Get__questNpcOverlapBuffer(), value.Purrnet_Get__questNpcOverlapBuffer());
            __isDelta |= DeltaPacker<global::Game.Quest.QuestCatalog>.WriteFunc(stream, oldValue.Purrnet_Get__questCatalog(), value.Purrnet_Get__questCatalog());
            __isDelta |= DeltaPacker<global::Menu.ItemData>.WriteFunc(stream, oldValue.Purrnet_Get__itemsData(), value.Purrnet_Get__itemsData());
            // Example: suppose only the inventory's player state service changed. This call
            // returns true through the inventory's WriteDelta, the other seven return false, and
            // this method keeps its flag set and returns true.
            __isDelta |= DeltaPacker<global::Server.ServerInventoryService>.WriteFunc(stream, oldValue.Purrnet_Get__inventory(), value.Purrnet_Get__inventory());
            __isDelta |= DeltaPacker<global::Server.ServerBagSnapshotService>.WriteFunc(stream, oldValue.Purrnet_Get__bagSnapshots(), value.Purrnet_Get__bagSnapshots());
            __isDelta |= DeltaPacker<global::Game.Quest.QuestProgressService>.WriteFunc(stream, oldValue.Purrnet_Get__clientQuestProgress(), value.Purrnet_Get__clientQuestProgress());
            __isDelta |= DeltaPacker<global::Game.EventSystem.GameEventSystem>.WriteFunc(stream, oldValue.Purrnet_Get__events(), value.Purrnet_Get__events());
            __isDelta |= DeltaPacker<global::PurrNet.NetworkManager>.WriteFunc(stream, oldValue.Purrnet_Get__networkManager(), value.Purrnet_Get__networkManager());
            // When none of the eight changed, the flag is cleared and false is returned, so the
            // reader's next bit is 0 and it copies oldValue.
            if(!__isDelta)
            {
                stream.ResetFlagAtAndMovePosition(__deltaPosition);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag that WriteDelta left. When the flag is 0, the result is Packer.Copy of
        /// oldValue and nothing further is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Server.ServerQuestService oldValue, ref global::Server.ServerQuestService value)
        {
            if(!stream.ReadBit())
            {
                value = Packer.Copy(oldValue);
                return;
            }

            // When the flag is 1, the null marker follows, then eight deltas, each decoded against
            // the matching value from oldValue. oldValue must therefore be the same baseline the
            // writer compared against.
            if(!stream.ReadIsNull(ref value)) return;
            global::UnityEngine.Collider[] _dF_Sf__questNpcOverlapBuffer = default;
            DeltaPacker<global::UnityEngine.Collider[]>.ReadFunc(stream, oldValue.Purrnet_Get__questNpcOverlapBuffer(), ref _dF_Sf__questNpcOverlapBuffer);
            value.Purrnet_Set__questNpcOverlapBuffer(_dF_Sf__questNpcOverlapBuffer);
            global::Game.Quest.QuestCatalog _dF_Sf__questCatalog = default;
            DeltaPacker<global::Game.Quest.QuestCatalog>.ReadFunc(stream, oldValue.Purrnet_Get__questCatalog(), ref _dF_Sf__questCatalog);
            value.Purrnet_Set__questCatalog(_dF_Sf__questCatalog);
            global::Menu.ItemData _dF_Sf__itemsData = default;
            DeltaPacker<global::Menu.ItemData>.ReadFunc(stream, oldValue.Purrnet_Get__itemsData(), ref _dF_Sf__itemsData);
            value.Purrnet_Set__itemsData(_dF_Sf__itemsData);
            // Through the inventory's registration, this decode runs the inventory serializer's
            // ReadDelta, which reads that serializer's own flag bit before anything else.
            global::Server.ServerInventoryService _dF_Sf__inventory = default;
            DeltaPacker<global::Server.ServerInventoryService>.ReadFunc(stream, oldValue.Purrnet_Get__inventory(), ref _dF_Sf__inventory);
            value.Purrnet_Set__inventory(_dF_Sf__inventory);
            global::Server.ServerBagSnapshotService _dF_Sf__bagSnapshots = default;
            DeltaPacker<global::Server.ServerBagSnapshotService>.ReadFunc(stream, oldValue.Purrnet_Get__bagSnapshots(), ref _dF_Sf__bagSnapshots);
            value.Purrnet_Set__bagSnapshots(_dF_Sf__bagSnapshots);
            global::Game.Quest.QuestProgressService _dF_Sf__clientQuestProgress = default;
            DeltaPacker<global::Game.Quest.QuestProgressService>.ReadFunc(stream, oldValue.Purrnet_Get__clientQuestProgress(), ref _dF_Sf__clientQuestProgress);
            value.Purrnet_Set__clientQuestProgress(_dF_Sf__clientQuestProgress);
            global::Game.EventSystem.GameEventSystem _dF_Sf__events = default;
            DeltaPacker<global::Game.EventSystem.GameEventSystem>.ReadFunc(stream, oldValue.Purrnet_Get__events(), ref _dF_Sf__events);
            value.Purrnet_Set__events(_dF_Sf__events);
            global::PurrNet.NetworkManager _dF_Sf__networkManager = default;
            DeltaPacker<global::PurrNet.NetworkManager>.ReadFunc(stream, oldValue.Purrnet_Get__networkManager(), ref _dF_Sf__networkManager);
            value.Purrnet_Set__networkManager(_dF_Sf__networkManager);
        }

        /// <summary>
        /// Installs the four methods for ServerQuestService in the plain and delta packer tables,
        /// and calls PurrEquality.Override for the type, as each serializer here does for its own
        /// type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            Packer<global::Server.ServerQuestService>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerQuestService> __deltaWriter_global_Server_ServerQuestService = WriteDelta;
            DeltaPacker<global::Server.ServerQuestService>.RegisterWriter(__deltaWriter_global_Server_ServerQuestService);
            NativeDeltaPacker<global::Server.ServerQuestService>.RegisterWriter(__deltaWriter_global_Server_ServerQuestService);
            Packer<global::Server.ServerQuestService>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerQuestService> __deltaReader_global_Server_ServerQuestService = ReadDelta;
            DeltaPacker<global::Server.ServerQuestService>.RegisterReader(__deltaReader_global_Server_ServerQuestService);
            NativeDeltaPacker<global::Server.ServerQuestService>.RegisterReader(__deltaReader_global_Server_ServerQuestService);
            PurrEquality.Override<global::Server.ServerQuestService>();
        }
    }
}
