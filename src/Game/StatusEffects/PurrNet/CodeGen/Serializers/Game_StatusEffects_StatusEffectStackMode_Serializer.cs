using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectStackMode_Serializer
	{
		/// <summary>
		/// Packers for StatusEffectStackMode; one shared delegate per direction keeps managed and
		/// native delta encodings identical.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectStackMode>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectStackMode> item = WriteDelta;
			DeltaPacker<StatusEffectStackMode>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectStackMode>.RegisterWriter(item);
			Packer<StatusEffectStackMode>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectStackMode> item2 = ReadDelta;
			DeltaPacker<StatusEffectStackMode>.RegisterReader(item2);
			// Copy and equality keep the library's default behaviour for this enum.
			NativeDeltaPacker<StatusEffectStackMode>.RegisterReader(item2);
		}
	}
}
