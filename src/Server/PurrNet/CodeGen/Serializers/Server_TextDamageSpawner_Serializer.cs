/*
 * Registers TextDamageSpawner through PackNetworkIdentity.RegisterIdentity when packers are
 * registered; the class has nothing else.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Server_TextDamageSpawner_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<TextDamageSpawner>();
		}
	}
}
