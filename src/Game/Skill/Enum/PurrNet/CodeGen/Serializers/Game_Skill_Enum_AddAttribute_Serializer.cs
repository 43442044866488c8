using Game.Skill.Enum;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Skill_Enum_AddAttribute_Serializer
	{
		/// <summary>
		/// Registers AddAttribute for full and delta packing; each writer is paired with a reader
		/// so the value round-trips.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<AddAttribute>.RegisterWriter(Write);
			DeltaWriteFunc<AddAttribute> item = WriteDelta;
			DeltaPacker<AddAttribute>.RegisterWriter(item);
			NativeDeltaPacker<AddAttribute>.RegisterWriter(item);
			Packer<AddAttribute>.RegisterReader(Read);
			DeltaReadFunc<AddAttribute> item2 = ReadDelta;
			DeltaPacker<AddAttribute>.RegisterReader(item2);
			// No copy or equality override is registered for this enum.
			NativeDeltaPacker<AddAttribute>.RegisterReader(item2);
		}
	}
}
