/*
 * Registers GameManager with PackNetworkIdentity.RegisterIdentity as part of packer registration;
 * nothing else happens here.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_GameManager_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<GameManager>();
		}
	}
}
