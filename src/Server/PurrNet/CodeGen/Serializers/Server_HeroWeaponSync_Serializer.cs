/*
 * Registers HeroWeaponSync with PackNetworkIdentity during the RegisterPackers pass, so values of
 * that type can be packed.
 */
using System.Runtime.CompilerServices;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Utils;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers;

[GeneratedByIL]
[Preserve]
public static class Server_HeroWeaponSync_Serializer
{
    [RegisterPackers(-1)]
    internal static void Register()
    {
        PackNetworkIdentity.RegisterIdentity<HeroWeaponSync>();
    }
}
