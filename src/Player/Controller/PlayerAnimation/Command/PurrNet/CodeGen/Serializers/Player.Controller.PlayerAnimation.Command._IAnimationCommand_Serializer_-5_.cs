/*
 * Registers only a network type hash for the IAnimationCommand interface through
 * NetworkRegister.Hash; there is no reader or writer here for it.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Player.Controller.PlayerAnimation.Command.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class Player_Controller_PlayerAnimation_Command_IAnimationCommand_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register()
        {
            NetworkRegister.Hash(typeof(Player.Controller.PlayerAnimation.Command.IAnimationCommand).TypeHandle);
        }
    }
}
