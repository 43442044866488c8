using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_SkillLevelSnapshot_Serializer
	{
		/// <summary>
		/// Full and delta packers for SkillLevelSnapshot; readers and writers must stay in pairs so
		/// both peers agree on the format.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<SkillLevelSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<SkillLevelSnapshot> item = WriteDelta;
			DeltaPacker<SkillLevelSnapshot>.RegisterWriter(item);
			// The same delegate backs DeltaPacker and NativeDeltaPacker, so both delta paths
			// produce identical bytes.
			NativeDeltaPacker<SkillLevelSnapshot>.RegisterWriter(item);
			Packer<SkillLevelSnapshot>.RegisterReader(Read);
			DeltaReadFunc<SkillLevelSnapshot> item2 = ReadDelta;
			DeltaPacker<SkillLevelSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<SkillLevelSnapshot>.RegisterReader(item2);
			PurrEquality.Override<SkillLevelSnapshot>();
		}
	}
}
