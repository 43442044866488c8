/*
 * Packs a PlayerTradeRequestEntry, a ushort EntryIndex and an int Amount, either whole or as a
 * delta against an earlier value, and registers the routines with an equality override. WriteDelta
 * writes one flag bit, then both field deltas, and cuts back to the cleared bit when neither
 * changed. ReadDelta reads the bit first and then either reads both deltas or copies the old
 * value.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeRequestEntry_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, PlayerTradeRequestEntry value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<ushort>.Write(stream, value.EntryIndex);
			// EntryIndex, written just before, is a ushort with a range of 0 to 65535.
			Packer<int>.Write(stream, value.Amount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref PlayerTradeRequestEntry value)
		{
			Packer<ushort>.Read(stream, ref value.EntryIndex);
			Packer<int>.Read(stream, ref value.Amount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, PlayerTradeRequestEntry oldValue, PlayerTradeRequestEntry value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			changed |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.EntryIndex, value.EntryIndex);
			// Amount's writer runs even when EntryIndex already changed, because |= evaluates both
			// sides.
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Amount, value.Amount);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, PlayerTradeRequestEntry oldValue, ref PlayerTradeRequestEntry value)
		{
			// Example: EntryIndex 2 is unchanged and Amount goes from 5 to 1; the bit is 1, so
			// both deltas are read.
			if (stream.ReadBit())
			{
				DeltaPacker<ushort>.ReadFunc(stream, oldValue.EntryIndex, ref value.EntryIndex);
				DeltaPacker<int>.ReadFunc(stream, oldValue.Amount, ref value.Amount);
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
			Packer<PlayerTradeRequestEntry>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeRequestEntry> item = WriteDelta;
			// One WriteDelta delegate is registered with both DeltaPacker and NativeDeltaPacker.
			DeltaPacker<PlayerTradeRequestEntry>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeRequestEntry>.RegisterWriter(item);
			Packer<PlayerTradeRequestEntry>.RegisterReader(Read);
			DeltaReadFunc<PlayerTradeRequestEntry> item2 = ReadDelta;
			DeltaPacker<PlayerTradeRequestEntry>.RegisterReader(item2);
			NativeDeltaPacker<PlayerTradeRequestEntry>.RegisterReader(item2);
			PurrEquality.Override<PlayerTradeRequestEntry>();
		}
	}
}
