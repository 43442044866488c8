/*
 * During packer registration, registers ItemPickupService through
 * PackNetworkIdentity.RegisterIdentity; there is no other code.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_ItemPickupService_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<ItemPickupService>();
		}
	}
}
