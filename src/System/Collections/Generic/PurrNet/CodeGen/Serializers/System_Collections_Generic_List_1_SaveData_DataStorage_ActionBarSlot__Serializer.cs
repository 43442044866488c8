/*
 * Registers the list packer for List<ActionBarSlot>, the type of ActionBarPage.slots, which the
 * ActionBarPage serializer packs.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_SaveData_DataStorage_ActionBarSlot__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<SaveData.DataStorage.ActionBarSlot>();
        }
    }
}
