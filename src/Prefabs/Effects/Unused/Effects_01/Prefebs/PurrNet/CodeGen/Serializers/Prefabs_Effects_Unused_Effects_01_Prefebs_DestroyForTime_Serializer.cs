/*
 * When the packers are registered, hands DestroyForTime to PackNetworkIdentity.RegisterIdentity;
 * the class carries no other code.
 */
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Prefabs.Effects.Unused.Effects_01.Prefebs.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Prefabs_Effects_Unused_Effects_01_Prefebs_DestroyForTime_Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackNetworkIdentity.RegisterIdentity<DestroyForTime>();
		}
	}
}
