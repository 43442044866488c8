/*
 * Registers ItemDropService with PackNetworkIdentity.RegisterIdentity during packer registration;
 * the class has no other members.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_ItemDropService_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<ItemDropService>();
		}
	}
}
