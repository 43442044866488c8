/*
 * Turns a ContentReleaseId into bits on a BitPacker and back, either whole or as a change against
 * an earlier value, and registers those routines with the packing layer. Write and Read handle
 * isHash and then part1 to part4, so both peers must share this field list and its order. The
 * delta pair works through one leading flag bit: WriteDelta clears it when no field moved, and
 * ReadDelta tests it before reading any field.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Authentication.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Authentication_ContentReleaseId_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, ContentReleaseId value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<bool>.Write(stream, value.isHash);
			Packer<ulong>.Write(stream, value.part1);
			Packer<ulong>.Write(stream, value.part2);
			Packer<ulong>.Write(stream, value.part3);
			Packer<ulong>.Write(stream, value.part4);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref ContentReleaseId value)
		{
			Packer<bool>.Read(stream, ref value.isHash);
			Packer<ulong>.Read(stream, ref value.part1);
			Packer<ulong>.Read(stream, ref value.part2);
			Packer<ulong>.Read(stream, ref value.part3);
			Packer<ulong>.Read(stream, ref value.part4);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, ContentReleaseId oldValue, ContentReleaseId value)
		{
			// Reserves the flag bit ahead of the field deltas and keeps its position, so the bit
			// can be cleared if nothing turns out to differ.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// A bool |= always evaluates its right side, so every field writes its delta even
			// after an earlier one reported a change; the reader runs all five field reads
			// whenever the flag is set.
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.isHash, value.isHash);
			changed |= DeltaPacker<ulong>.WriteFunc(stream, oldValue.part1, value.part1);
			changed |= DeltaPacker<ulong>.WriteFunc(stream, oldValue.part2, value.part2);
			changed |= DeltaPacker<ulong>.WriteFunc(stream, oldValue.part3, value.part3);
			changed |= DeltaPacker<ulong>.WriteFunc(stream, oldValue.part4, value.part4);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, ContentReleaseId oldValue, ref ContentReleaseId value)
		{
			// Example: old and new differ only in part3, so WriteDelta left the flag at 1 and this
			// branch reads all five fields against the old ones.
			if (stream.ReadBit())
			{
				DeltaPacker<bool>.ReadFunc(stream, oldValue.isHash, ref value.isHash);
				DeltaPacker<ulong>.ReadFunc(stream, oldValue.part1, ref value.part1);
				DeltaPacker<ulong>.ReadFunc(stream, oldValue.part2, ref value.part2);
				DeltaPacker<ulong>.ReadFunc(stream, oldValue.part3, ref value.part3);
				DeltaPacker<ulong>.ReadFunc(stream, oldValue.part4, ref value.part4);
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
			Packer<ContentReleaseId>.RegisterWriter(Write);
			DeltaWriteFunc<ContentReleaseId> item = WriteDelta;
			DeltaPacker<ContentReleaseId>.RegisterWriter(item);
			NativeDeltaPacker<ContentReleaseId>.RegisterWriter(item);
			Packer<ContentReleaseId>.RegisterReader(Read);
			DeltaReadFunc<ContentReleaseId> item2 = ReadDelta;
			DeltaPacker<ContentReleaseId>.RegisterReader(item2);
			NativeDeltaPacker<ContentReleaseId>.RegisterReader(item2);
			PurrEquality.Override<ContentReleaseId>();
		}
	}
}
