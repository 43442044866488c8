/*
 * Packs a PlayerTradeEntry, made of an int ItemId, an int Amount and a long UnitPrice, either
 * whole or as a delta against an earlier entry, and registers the routines with an equality
 * override. WriteDelta writes a flag bit and the three field deltas, and cuts back to the cleared
 * bit when none changed. ReadDelta reads that bit to choose between the field reads and a copy of
 * the old entry.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeEntry_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, PlayerTradeEntry value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<int>.Write(stream, value.ItemId);
			Packer<int>.Write(stream, value.Amount);
			// UnitPrice is the one long field; Read must use long for it too.
			Packer<long>.Write(stream, value.UnitPrice);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref PlayerTradeEntry value)
		{
			Packer<int>.Read(stream, ref value.ItemId);
			Packer<int>.Read(stream, ref value.Amount);
			Packer<long>.Read(stream, ref value.UnitPrice);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, PlayerTradeEntry oldValue, PlayerTradeEntry value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// All three writers run under |=, so a changed ItemId still lets Amount and UnitPrice
			// write their deltas.
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.ItemId, value.ItemId);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Amount, value.Amount);
			changed |= DeltaPacker<long>.WriteFunc(stream, oldValue.UnitPrice, value.UnitPrice);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, PlayerTradeEntry oldValue, ref PlayerTradeEntry value)
		{
			// Example: Amount goes from 10 to 7 with the same ItemId and UnitPrice; the bit is 1
			// and all three deltas are read.
			if (stream.ReadBit())
			{
				DeltaPacker<int>.ReadFunc(stream, oldValue.ItemId, ref value.ItemId);
				DeltaPacker<int>.ReadFunc(stream, oldValue.Amount, ref value.Amount);
				DeltaPacker<long>.ReadFunc(stream, oldValue.UnitPrice, ref value.UnitPrice);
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
			Packer<PlayerTradeEntry>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeEntry> item = WriteDelta;
			DeltaPacker<PlayerTradeEntry>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeEntry>.RegisterWriter(item);
			Packer<PlayerTradeEntry>.RegisterReader(Read);
			DeltaReadFunc<PlayerTradeEntry> item2 = ReadDelta;
			DeltaPacker<PlayerTradeEntry>.RegisterReader(item2);
			NativeDeltaPacker<PlayerTradeEntry>.RegisterReader(item2);
			PurrEquality.Override<PlayerTradeEntry>();
		}
	}
}
