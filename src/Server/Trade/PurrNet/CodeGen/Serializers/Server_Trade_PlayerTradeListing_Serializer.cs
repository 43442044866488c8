/*
 * Packs a PlayerTradeListing, either whole or as a delta against an earlier listing, and registers
 * it with copy and equality overrides. Its fields are a PlayerID Owner, a uint Revision, a byte
 * Mode, a string Title and an array of PlayerTradeEntry. Each goes through the generic packer for
 * its type, so the Owner and Entries layouts come from what is registered for PlayerID and
 * PlayerTradeEntry[]. The delta pair puts one flag bit before the five field deltas.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeListing_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, PlayerTradeListing value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<global::PurrNet.PlayerID>.Write(stream, value.Owner);
			Packer<uint>.Write(stream, value.Revision);
			// Mode is a raw byte, holding 0 to 255.
			Packer<byte>.Write(stream, value.Mode);
			Packer<string>.Write(stream, value.Title);
			Packer<global::Server.Trade.PlayerTradeEntry[]>.Write(stream, value.Entries);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref PlayerTradeListing value)
		{
			Packer<global::PurrNet.PlayerID>.Read(stream, ref value.Owner);
			Packer<uint>.Read(stream, ref value.Revision);
			Packer<byte>.Read(stream, ref value.Mode);
			Packer<string>.Read(stream, ref value.Title);
			Packer<global::Server.Trade.PlayerTradeEntry[]>.Read(stream, ref value.Entries);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, PlayerTradeListing oldValue, PlayerTradeListing value)
		{
			// The flag is set first and rolled back if no field differs; the saved index is where
			// the rollback lands.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			changed |= DeltaPacker<global::PurrNet.PlayerID>.WriteFunc(stream, oldValue.Owner, value.Owner);
			changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Revision, value.Revision);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.Mode, value.Mode);
			// Title and Entries are still written after a change in Owner, Revision or Mode, since
			// |= evaluates every call.
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Title, value.Title);
			changed |= DeltaPacker<global::Server.Trade.PlayerTradeEntry[]>.WriteFunc(stream, oldValue.Entries, value.Entries);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, PlayerTradeListing oldValue, ref PlayerTradeListing value)
		{
			// Example: only Revision moved from 4 to 5; the flag is 1 and all five deltas are read
			// against the old listing.
			if (stream.ReadBit())
			{
				DeltaPacker<global::PurrNet.PlayerID>.ReadFunc(stream, oldValue.Owner, ref value.Owner);
				DeltaPacker<uint>.ReadFunc(stream, oldValue.Revision, ref value.Revision);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.Mode, ref value.Mode);
				DeltaPacker<string>.ReadFunc(stream, oldValue.Title, ref value.Title);
				DeltaPacker<global::Server.Trade.PlayerTradeEntry[]>.ReadFunc(stream, oldValue.Entries, ref value.Entries);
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
			Packer<PlayerTradeListing>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeListing> item = WriteDelta;
			DeltaPacker<PlayerTradeListing>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeListing>.RegisterWriter(item);
			Packer<PlayerTradeListing>.RegisterReader(Read);
			DeltaReadFunc<PlayerTradeListing> item2 = ReadDelta;
			DeltaPacker<PlayerTradeListing>.RegisterReader(item2);
			NativeDeltaPacker<PlayerTradeListing>.RegisterReader(item2);
			// A copy override is registered here too; the listing holds a string and an array.
			PurrCopy.Override<PlayerTradeListing>();
			PurrEquality.Override<PlayerTradeListing>();
		}
	}
}
