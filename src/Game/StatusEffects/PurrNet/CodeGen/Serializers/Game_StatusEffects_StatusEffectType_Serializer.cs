using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectType_Serializer
	{
		/// <summary>
		/// Enum packers for StatusEffectType; no copy or equality override is registered, so those
		/// keep the library's default handling.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectType>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectType> item = WriteDelta;
			DeltaPacker<StatusEffectType>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectType>.RegisterWriter(item);
			Packer<StatusEffectType>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectType> item2 = ReadDelta;
			DeltaPacker<StatusEffectType>.RegisterReader(item2);
			// Native delta reads reuse the same ReadDelta delegate as the managed delta packer.
			NativeDeltaPacker<StatusEffectType>.RegisterReader(item2);
		}
	}
}
