/*
 * Packs a QuestSnapshot, a uint Sequence and an array of QuestSnapshotItem, either whole or as a
 * delta, and registers it with copy and equality overrides. The Items array goes through the
 * packers registered for QuestSnapshotItem[], so the per-item layout comes from whatever is
 * registered for QuestSnapshotItem. WriteDelta writes a flag bit, then both field deltas, and
 * rolls back to the cleared bit when neither changed.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_QuestSnapshot_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, QuestSnapshot value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<uint>.Write(stream, value.Sequence);
			Packer<global::Server.QuestSnapshotItem[]>.Write(stream, value.Items);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref QuestSnapshot value)
		{
			Packer<uint>.Read(stream, ref value.Sequence);
			Packer<global::Server.QuestSnapshotItem[]>.Read(stream, ref value.Items);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, QuestSnapshot oldValue, QuestSnapshot value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Sequence, value.Sequence);
			// This runs even when Sequence has already changed, since |= does not short-circuit.
			changed |= DeltaPacker<global::Server.QuestSnapshotItem[]>.WriteFunc(stream, oldValue.Items, value.Items);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, QuestSnapshot oldValue, ref QuestSnapshot value)
		{
			// Example: Sequence is unchanged but one item differs; the Items writer reported it,
			// so the bit is 1 and both field reads run.
			if (stream.ReadBit())
			{
				DeltaPacker<uint>.ReadFunc(stream, oldValue.Sequence, ref value.Sequence);
				DeltaPacker<global::Server.QuestSnapshotItem[]>.ReadFunc(stream, oldValue.Items, ref value.Items);
			}
			else
			{
				// Unchanged: a copy of the old value, sharing nothing with it.
				value = Packer.Copy(ref oldValue);
			}
		}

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
			// Copy is overridden as well as equality for QuestSnapshot, which holds an array
			// field.
			PurrCopy.Override<QuestSnapshot>();
			PurrEquality.Override<QuestSnapshot>();
		}
	}
}
