using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_QuestSnapshot_Serializer
	{
		/// <summary>
		/// Registers QuestSnapshot with the full, delta and native delta packers, plus copy and
		/// equality overrides.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<QuestSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<QuestSnapshot> item = WriteDelta;
			DeltaPacker<QuestSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<QuestSnapshot>.RegisterWriter(item);
			Packer<QuestSnapshot>.RegisterReader(Read);
			DeltaReadFunc<QuestSnapshot> item2 = ReadDelta;
			DeltaPacker<QuestSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<QuestSnapshot>.RegisterReader(item2);
			// Unlike QuestSnapshotItem, this type also overrides PurrCopy, so copies use the
			// registered routine.
			PurrCopy.Override<QuestSnapshot>();
			PurrEquality.Override<QuestSnapshot>();
		}
	}
}
