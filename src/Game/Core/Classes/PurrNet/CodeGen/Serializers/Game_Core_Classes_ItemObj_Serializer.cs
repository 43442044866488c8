/*
 * When packers are registered, hands ItemObj to PackNetworkIdentity.RegisterIdentity; the class
 * holds no other code.
 */
using Game.Core.Classes;
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Core.Classes.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_Core_Classes_ItemObj_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<ItemObj>();
		}
	}
}
