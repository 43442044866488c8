/*
 * Registers the list packer for List<ActionBarPage>, the type of ActionBarProgress.pages; the
 * pages themselves use the ActionBarPage serializer.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_SaveData_DataStorage_ActionBarPage__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<SaveData.DataStorage.ActionBarPage>();
        }
    }
}
