using Game.Skill.Enum;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Skill_Enum_ValueSkillType_Serializer
	{
		/// <summary>
		/// Packers for ValueSkillType; the same delegate backs both delta packers in each
		/// direction.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<ValueSkillType>.RegisterWriter(Write);
			DeltaWriteFunc<ValueSkillType> item = WriteDelta;
			DeltaPacker<ValueSkillType>.RegisterWriter(item);
			NativeDeltaPacker<ValueSkillType>.RegisterWriter(item);
			Packer<ValueSkillType>.RegisterReader(Read);
			DeltaReadFunc<ValueSkillType> item2 = ReadDelta;
			DeltaPacker<ValueSkillType>.RegisterReader(item2);
			// Copy and equality keep the library's default behaviour for this enum.
			NativeDeltaPacker<ValueSkillType>.RegisterReader(item2);
		}
	}
}
