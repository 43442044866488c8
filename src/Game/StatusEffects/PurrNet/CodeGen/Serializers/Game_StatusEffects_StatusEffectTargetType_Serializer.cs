using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectTargetType_Serializer
	{
		/// <summary>
		/// Registers StatusEffectTargetType for full and delta packing, with matching reader and
		/// writer pairs.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectTargetType>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectTargetType> item = WriteDelta;
			DeltaPacker<StatusEffectTargetType>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectTargetType>.RegisterWriter(item);
			Packer<StatusEffectTargetType>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectTargetType> item2 = ReadDelta;
			DeltaPacker<StatusEffectTargetType>.RegisterReader(item2);
			// No copy or equality override is registered for this enum, unlike the snapshot types.
			NativeDeltaPacker<StatusEffectTargetType>.RegisterReader(item2);
		}
	}
}
