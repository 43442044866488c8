/*
 * Registers PurrNet's list packer for List<CombatAnimationProfile>, so fields of that list type
 * can be packed; its single method does nothing else.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class System_Collections_Generic_List_1_Player_Controller_PlayerAnimation_CombatAnimationProfile__Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            PackCollections.RegisterList<Player.Controller.PlayerAnimation.CombatAnimationProfile>();
        }
    }
}
