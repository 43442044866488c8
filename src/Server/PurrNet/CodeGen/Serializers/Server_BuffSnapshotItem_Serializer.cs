using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_BuffSnapshotItem_Serializer
	{
		/// <summary>
		/// Packers for BuffSnapshotItem; only equality is overridden, so copies are not routed
		/// through PurrCopy's override.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<BuffSnapshotItem>.RegisterWriter(Write);
			DeltaWriteFunc<BuffSnapshotItem> item = WriteDelta;
			DeltaPacker<BuffSnapshotItem>.RegisterWriter(item);
			NativeDeltaPacker<BuffSnapshotItem>.RegisterWriter(item);
			Packer<BuffSnapshotItem>.RegisterReader(Read);
			DeltaReadFunc<BuffSnapshotItem> item2 = ReadDelta;
			DeltaPacker<BuffSnapshotItem>.RegisterReader(item2);
			// Native delta reads reuse the same ReadDelta delegate as the managed delta packer.
			NativeDeltaPacker<BuffSnapshotItem>.RegisterReader(item2);
			PurrEquality.Override<BuffSnapshotItem>();
		}
	}
}
