using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_QuestSnapshotItem_Serializer
	{
		/// <summary>
		/// Packers for QuestSnapshotItem; only equality is overridden here, so copying keeps
		/// PurrCopy's default behaviour.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<QuestSnapshotItem>.RegisterWriter(Write);
			DeltaWriteFunc<QuestSnapshotItem> item = WriteDelta;
			DeltaPacker<QuestSnapshotItem>.RegisterWriter(item);
			NativeDeltaPacker<QuestSnapshotItem>.RegisterWriter(item);
			Packer<QuestSnapshotItem>.RegisterReader(Read);
			DeltaReadFunc<QuestSnapshotItem> item2 = ReadDelta;
			DeltaPacker<QuestSnapshotItem>.RegisterReader(item2);
			// The reader delegate is shared across both delta packers, mirroring the writer setup
			// above.
			NativeDeltaPacker<QuestSnapshotItem>.RegisterReader(item2);
			PurrEquality.Override<QuestSnapshotItem>();
		}
	}
}
