/*
 * Gives serializers get and set access to private instance fields of quest, skill, path and server
 * types through UnsafeAccessor externs. The runtime binds each extern to the field named in its
 * attribute and returns a ref to that field. Each public Purrnet_Get__ method reads through that
 * ref and each Purrnet_Set__ method assigns through it, so both act on the live field of the
 * instance passed in. Three static classes with the same name sit in three namespaces, and each
 * holds only the accessors for the types handled there. Class instances are passed plainly, while
 * the one struct is passed by ref so that writes reach the caller's variable.
 */
using System.Runtime.CompilerServices;

// The Purrnet_Get__/Purrnet_Set__ field accessors the PurrNet weaver adds to a serialized type,
// called by its serializer. Without the weaver they are extension methods in the serializers'
// namespaces, reaching the private field (an auto-property's backing field) by name.
namespace Game.Quest.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Covers the two Game.Quest classes. QuestNpcMarkerService's _contactResolver field is itself
    /// of the QuestNpcContactResolver type.
    /// </summary>
    internal static class PurrnetFieldAccessors
    {
        /// <summary>
        /// The Name string must match the declared field exactly, because the runtime looks the
        /// field up by name on the parameter's type. If _questCatalog is renamed in
        /// QuestNpcContactResolver without updating this string, the first call throws
        /// MissingFieldException.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_questCatalog")]
        private static extern ref global::Game.Quest.QuestCatalog QuestCatalogField(global::Game.Quest.QuestNpcContactResolver value);

        /// <summary>
        /// Same pattern for _questProgressService. The ref return type must equal the field's
        /// declared type, here QuestProgressService, or binding fails on the first call.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_questProgressService")]
        private static extern ref global::Game.Quest.QuestProgressService QuestProgressServiceField(global::Game.Quest.QuestNpcContactResolver value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_contactResolver")]
        private static extern ref global::Game.Quest.QuestNpcContactResolver ContactResolverField(global::Game.Quest.QuestNpcMarkerService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_markerProgress")]
        private static extern ref global::SaveData.DataStorage.QuestNpcMarkerProgress MarkerProgressField(global::Game.Quest.QuestNpcMarkerService value);

        /// <summary>
        /// Method names are Purrnet_Get_ or Purrnet_Set_ followed by the field name, so
        /// _questCatalog gives Purrnet_Get__questCatalog, which explains the double underscore.
        /// </summary>
        public static global::Game.Quest.QuestCatalog Purrnet_Get__questCatalog(this global::Game.Quest.QuestNpcContactResolver value) => QuestCatalogField(value);
        /// <summary>
        /// The setter assigns through the returned ref, writing the field in place on the given
        /// instance. No property setter or other logic of the class runs.
        /// </summary>
        public static void Purrnet_Set__questCatalog(this global::Game.Quest.QuestNpcContactResolver value, global::Game.Quest.QuestCatalog v) => QuestCatalogField(value) = v;
        public static global::Game.Quest.QuestProgressService Purrnet_Get__questProgressService(this global::Game.Quest.QuestNpcContactResolver value) => QuestProgressServiceField(value);
        public static void Purrnet_Set__questProgressService(this global::Game.Quest.QuestNpcContactResolver value, global::Game.Quest.QuestProgressService v) => QuestProgressServiceField(value) = v;

        public static global::Game.Quest.QuestNpcContactResolver Purrnet_Get__contactResolver(this global::Game.Quest.QuestNpcMarkerService value) => ContactResolverField(value);
        public static void Purrnet_Set__contactResolver(this global::Game.Quest.QuestNpcMarkerService value, global::Game.Quest.QuestNpcContactResolver v) => ContactResolverField(value) = v;
        public static global::SaveData.DataStorage.QuestNpcMarkerProgress Purrnet_Get__markerProgress(this global::Game.Quest.QuestNpcMarkerService value) => MarkerProgressField(value);
        public static void Purrnet_Set__markerProgress(this global::Game.Quest.QuestNpcMarkerService value, global::SaveData.DataStorage.QuestNpcMarkerProgress v) => MarkerProgressField(value) = v;
    }
}

namespace PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Covers types in the global namespace, EnemySupportSkillDefinition and Paths, which is why
    /// their names carry only the global:: prefix.
    /// </summary>
    internal static class PurrnetFieldAccessors
    {
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_definitionId")]
        private static extern ref string DefinitionIdField(global::EnemySupportSkillDefinition value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_displayName")]
        private static extern ref string DisplayNameField(global::EnemySupportSkillDefinition value);

        /// <summary>
        /// _skill holds a Game.Skill.ActiveSkillSupport. Setting it replaces whatever value the
        /// definition held.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_skill")]
        private static extern ref global::Game.Skill.ActiveSkillSupport SkillField(global::EnemySupportSkillDefinition value);

        /// <summary>
        /// The Paths accessors follow the same scheme for its _savesPath string and its _filePaths
        /// ScriptablePaths field.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_savesPath")]
        private static extern ref string SavesPathField(global::Paths value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_filePaths")]
        private static extern ref global::ScriptablePaths FilePathsField(global::Paths value);

        /// <summary>
        /// Each getter and setter pair reads or writes one field, so a serializer can fill a
        /// definition field by field without calling any of its methods.
        /// </summary>
        public static string Purrnet_Get__definitionId(this global::EnemySupportSkillDefinition value) => DefinitionIdField(value);
        public static void Purrnet_Set__definitionId(this global::EnemySupportSkillDefinition value, string v) => DefinitionIdField(value) = v;
        public static string Purrnet_Get__displayName(this global::EnemySupportSkillDefinition value) => DisplayNameField(value);
        public static void Purrnet_Set__displayName(this global::EnemySupportSkillDefinition value, string v) => DisplayNameField(value) = v;
        public static global::Game.Skill.ActiveSkillSupport Purrnet_Get__skill(this global::EnemySupportSkillDefinition value) => SkillField(value);
        public static void Purrnet_Set__skill(this global::EnemySupportSkillDefinition value, global::Game.Skill.ActiveSkillSupport v) => SkillField(value) = v;

        public static string Purrnet_Get__savesPath(this global::Paths value) => SavesPathField(value);
        public static void Purrnet_Set__savesPath(this global::Paths value, string v) => SavesPathField(value) = v;
        public static global::ScriptablePaths Purrnet_Get__filePaths(this global::Paths value) => FilePathsField(value);
        public static void Purrnet_Set__filePaths(this global::Paths value, global::ScriptablePaths v) => FilePathsField(value) = v;
    }
}

namespace Server.PurrNet.CodeGen.Serializers
{
    /// <summary>
    /// Covers the Server namespace: the backing fields of the QuestCommandResult struct, and the
    /// private references held by the inventory, quest and bag snapshot services.
    /// </summary>
    internal static class PurrnetFieldAccessors
    {
        /// <summary>
        /// These externs take QuestCommandResult by ref, so the ref they return points into the
        /// caller's struct variable and not into a temporary copy.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<Accepted>k__BackingField")]
        private static extern ref bool AcceptedField(ref global::Server.QuestCommandResult value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<Reason>k__BackingField")]
        private static extern ref string ReasonField(ref global::Server.QuestCommandResult value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<QuestSnapshotPayload>k__BackingField")]
        private static extern ref string QuestSnapshotPayloadField(ref global::Server.QuestCommandResult value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "<InventorySnapshotPayload>k__BackingField")]
        private static extern ref string InventorySnapshotPayloadField(ref global::Server.QuestCommandResult value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_bagSnapshots")]
        private static extern ref global::Server.ServerBagSnapshotService BagSnapshotsField(global::Server.ServerInventoryService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_playerStates")]
        private static extern ref global::Server.ServerPlayerStateService PlayerStatesField(global::Server.ServerInventoryService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_questNpcOverlapBuffer")]
        private static extern ref global::UnityEngine.Collider[] QuestNpcOverlapBufferField(global::Server.ServerQuestService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_questCatalog")]
        private static extern ref global::Game.Quest.QuestCatalog QuestCatalogField(global::Server.ServerQuestService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_itemsData")]
        private static extern ref global::Menu.ItemData ItemsDataField(global::Server.ServerQuestService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_inventory")]
        private static extern ref global::Server.ServerInventoryService InventoryField(global::Server.ServerQuestService value);

        /// <summary>
        /// This second BagSnapshotsField differs from the first only in its parameter type.
        /// Overload resolution picks this one for a ServerQuestService and the first for a
        /// ServerInventoryService, and each binds to its own class's _bagSnapshots field.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_bagSnapshots")]
        private static extern ref global::Server.ServerBagSnapshotService BagSnapshotsField(global::Server.ServerQuestService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_clientQuestProgress")]
        private static extern ref global::Game.Quest.QuestProgressService ClientQuestProgressField(global::Server.ServerQuestService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_events")]
        private static extern ref global::Game.EventSystem.GameEventSystem EventsField(global::Server.ServerQuestService value);

        /// <summary>
        /// _networkManager holds a PurrNet.NetworkManager. The setter only swaps the reference
        /// stored in the service.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_networkManager")]
        private static extern ref global::PurrNet.NetworkManager NetworkManagerField(global::Server.ServerQuestService value);

        /// <summary>
        /// Both dictionaries are keyed by PurrNet.PlayerID. One holds the nested PlayerBagSnapshot
        /// values and the other holds SlotProgress values.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_snapshots")]
        private static extern ref global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot> SnapshotsField(global::Server.ServerBagSnapshotService value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_equipmentSnapshots")]
        private static extern ref global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress> EquipmentSnapshotsField(global::Server.ServerBagSnapshotService value);

        /// <summary>
        /// As ref extensions on a struct, these can be called only on an assignable variable, and
        /// the setter changes that variable itself. The &lt; and &gt; of the backing field name
        /// become underscores, so &lt;Accepted&gt;k__BackingField gives
        /// Purrnet_Get__Accepted_k__BackingField.
        /// </summary>
        public static bool Purrnet_Get__Accepted_k__BackingField(this ref global::Server.QuestCommandResult value) => AcceptedField(ref value);
        public static void Purrnet_Set__Accepted_k__BackingField(this ref global::Server.QuestCommandResult value, bool v) => AcceptedField(ref value) = v;
        public static string Purrnet_Get__Reason_k__BackingField(this ref global::Server.QuestCommandResult value) => ReasonField(ref value);
        public static void Purrnet_Set__Reason_k__BackingField(this ref global::Server.QuestCommandResult value, string v) => ReasonField(ref value) = v;
        public static string Purrnet_Get__QuestSnapshotPayload_k__BackingField(this ref global::Server.QuestCommandResult value) => QuestSnapshotPayloadField(ref value);
        public static void Purrnet_Set__QuestSnapshotPayload_k__BackingField(this ref global::Server.QuestCommandResult value, string v) => QuestSnapshotPayloadField(ref value) = v;
        public static string Purrnet_Get__InventorySnapshotPayload_k__BackingField(this ref global::Server.QuestCommandResult value) => InventorySnapshotPayloadField(ref value);
        public static void Purrnet_Set__InventorySnapshotPayload_k__BackingField(this ref global::Server.QuestCommandResult value, string v) => InventorySnapshotPayloadField(ref value) = v;

        public static global::Server.ServerBagSnapshotService Purrnet_Get__bagSnapshots(this global::Server.ServerInventoryService value) => BagSnapshotsField(value);
        public static void Purrnet_Set__bagSnapshots(this global::Server.ServerInventoryService value, global::Server.ServerBagSnapshotService v) => BagSnapshotsField(value) = v;
        public static global::Server.ServerPlayerStateService Purrnet_Get__playerStates(this global::Server.ServerInventoryService value) => PlayerStatesField(value);
        public static void Purrnet_Set__playerStates(this global::Server.ServerInventoryService value, global::Server.ServerPlayerStateService v) => PlayerStatesField(value) = v;

        /// <summary>
        /// The getter returns the service's array object itself, so writing its elements changes
        /// the buffer the service uses. The setter replaces the whole array.
        /// </summary>
        public static global::UnityEngine.Collider[] Purrnet_Get__questNpcOverlapBuffer(this global::Server.ServerQuestService value) => QuestNpcOverlapBufferField(value);
        public static void Purrnet_Set__questNpcOverlapBuffer(this global::Server.ServerQuestService value, global::UnityEngine.Collider[] v) => QuestNpcOverlapBufferField(value) = v;
        public static global::Game.Quest.QuestCatalog Purrnet_Get__questCatalog(this global::Server.ServerQuestService value) => QuestCatalogField(value);
        public static void Purrnet_Set__questCatalog(this global::Server.ServerQuestService value, global::Game.Quest.QuestCatalog v) => QuestCatalogField(value) = v;
        public static global::Menu.ItemData Purrnet_Get__itemsData(this global::Server.ServerQuestService value) => ItemsDataField(value);
        public static void Purrnet_Set__itemsData(this global::Server.ServerQuestService value, global::Menu.ItemData v) => ItemsDataField(value) = v;
        public static global::Server.ServerInventoryService Purrnet_Get__inventory(this global::Server.ServerQuestService value) => InventoryField(value);
        public static void Purrnet_Set__inventory(this global::Server.ServerQuestService value, global::Server.ServerInventoryService v) => InventoryField(value) = v;
        /// <summary>
        /// Same method name as the ServerInventoryService overload above; the receiver type decides
        /// which one runs and which field is read.
        /// </summary>
        public static global::Server.ServerBagSnapshotService Purrnet_Get__bagSnapshots(this global::Server.ServerQuestService value) => BagSnapshotsField(value);
        public static void Purrnet_Set__bagSnapshots(this global::Server.ServerQuestService value, global::Server.ServerBagSnapshotService v) => BagSnapshotsField(value) = v;
        public static global::Game.Quest.QuestProgressService Purrnet_Get__clientQuestProgress(this global::Server.ServerQuestService value) => ClientQuestProgressField(value);
        public static void Purrnet_Set__clientQuestProgress(this global::Server.ServerQuestService value, global::Game.Quest.QuestProgressService v) => ClientQuestProgressField(value) = v;
        public static global::Game.EventSystem.GameEventSystem Purrnet_Get__events(this global::Server.ServerQuestService value) => EventsField(value);
        public static void Purrnet_Set__events(this global::Server.ServerQuestService value, global::Game.EventSystem.GameEventSystem v) => EventsField(value) = v;
        public static global::PurrNet.NetworkManager Purrnet_Get__networkManager(this global::Server.ServerQuestService value) => NetworkManagerField(value);
        public static void Purrnet_Set__networkManager(this global::Server.ServerQuestService value, global::PurrNet.NetworkManager v) => NetworkManagerField(value) = v;

        /// <summary>
        /// The getter returns the dictionary the service holds, not a copy, so adding or removing
        /// entries through it changes the service's state. The setter swaps in a different
        /// dictionary.
        /// </summary>
        public static global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot> Purrnet_Get__snapshots(this global::Server.ServerBagSnapshotService value) => SnapshotsField(value);
        public static void Purrnet_Set__snapshots(this global::Server.ServerBagSnapshotService value, global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::Server.ServerBagSnapshotService.PlayerBagSnapshot> v) => SnapshotsField(value) = v;
        public static global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress> Purrnet_Get__equipmentSnapshots(this global::Server.ServerBagSnapshotService value) => EquipmentSnapshotsField(value);
        public static void Purrnet_Set__equipmentSnapshots(this global::Server.ServerBagSnapshotService value, global::System.Collections.Generic.Dictionary<global::PurrNet.PlayerID, global::SaveData.DataStorage.SlotProgress> v) => EquipmentSnapshotsField(value) = v;
    }
}
