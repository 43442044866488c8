/*
 * Packs a BuffSnapshot, a uint Sequence followed by an array of BuffSnapshotItem, either whole or
 * as a delta, and registers the routines together with copy and equality overrides. The array goes
 * through Packer and DeltaPacker for BuffSnapshotItem[], so its element layout depends on what is
 * registered for BuffSnapshotItem. The delta form is one flag bit, then the Sequence delta and the
 * Items delta.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_BuffSnapshot_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, BuffSnapshot value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<uint>.Write(stream, value.Sequence);
			Packer<global::Server.BuffSnapshotItem[]>.Write(stream, value.Items);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref BuffSnapshot value)
		{
			Packer<uint>.Read(stream, ref value.Sequence);
			Packer<global::Server.BuffSnapshotItem[]>.Read(stream, ref value.Items);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, BuffSnapshot oldValue, BuffSnapshot value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Sequence, value.Sequence);
			// The array delta is written even if Sequence already changed, because |= always
			// evaluates both sides.
			changed |= DeltaPacker<global::Server.BuffSnapshotItem[]>.WriteFunc(stream, oldValue.Items, value.Items);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, BuffSnapshot oldValue, ref BuffSnapshot value)
		{
			// Example: Sequence goes from 7 to 8 with equal Items, which leaves the flag at 1, so
			// both field reads run.
			if (stream.ReadBit())
			{
				DeltaPacker<uint>.ReadFunc(stream, oldValue.Sequence, ref value.Sequence);
				DeltaPacker<global::Server.BuffSnapshotItem[]>.ReadFunc(stream, oldValue.Items, ref value.Items);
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
			Packer<BuffSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<BuffSnapshot> item = WriteDelta;
			DeltaPacker<BuffSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<BuffSnapshot>.RegisterWriter(item);
			Packer<BuffSnapshot>.RegisterReader(Read);
			DeltaReadFunc<BuffSnapshot> item2 = ReadDelta;
			DeltaPacker<BuffSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<BuffSnapshot>.RegisterReader(item2);
			// PurrCopy is overridden here as well as equality; BuffSnapshot holds an array field.
			PurrCopy.Override<BuffSnapshot>();
			PurrEquality.Override<BuffSnapshot>();
		}
	}
}
