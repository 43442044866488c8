/*
 * During packer registration, registers array packing for StatusEffectProgress through
 * PackCollections.RegisterArray; the class holds nothing else.
 */
using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static class Game_StatusEffects_StatusEffectProgress_I__I__Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackCollections.RegisterArray<StatusEffectProgress>();
		}
	}
}
