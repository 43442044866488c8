/*
 * Hands TornadoPositionSync to PackNetworkIdentity.RegisterIdentity during packer registration,
 * with no other code in the class.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Server_TornadoPositionSync_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<TornadoPositionSync>();
		}
	}
}
