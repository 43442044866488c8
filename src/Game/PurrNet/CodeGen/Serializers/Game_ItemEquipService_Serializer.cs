/*
 * Passes ItemEquipService to PackNetworkIdentity.RegisterIdentity when packers are registered, and
 * does nothing else.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_ItemEquipService_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<ItemEquipService>();
		}
	}
}
