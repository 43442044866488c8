/*
 * Hands the runtime type handle of IChatRecipientSelection to NetworkRegister.Hash and registers
 * no reader or writer for that type.
 */
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet;
using PurrNet.Transports;
using PurrNet.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Buffers;
using System.Runtime.CompilerServices;
using Game.Chat;

namespace Game.Chat.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static class Game_Chat_IChatRecipientSelection_Serializer
    {
        /// <summary>
        /// Carries RegisterPackers(-1), the same attribute every registration method in these
        /// serializers uses.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register()
        {
            NetworkRegister.Hash(typeof(global::Game.Chat.IChatRecipientSelection).TypeHandle);
        }
    }
}
