/*
 * Packs a SkillLevelSnapshot, an int SkillId and a ushort Level, either whole or as a delta
 * against an earlier value, and registers the routines with an equality override. WriteDelta
 * writes one flag bit and then both field deltas, and rolls the stream back to the cleared bit if
 * neither changed. ReadDelta tests that bit before reading.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_SkillLevelSnapshot_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, SkillLevelSnapshot value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<int>.Write(stream, value.SkillId);
			// Level is a ushort, so it holds 0 to 65535.
			Packer<ushort>.Write(stream, value.Level);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref SkillLevelSnapshot value)
		{
			Packer<int>.Read(stream, ref value.SkillId);
			Packer<ushort>.Read(stream, ref value.Level);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, SkillLevelSnapshot oldValue, SkillLevelSnapshot value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// Both writers run under |=, so a changed SkillId does not skip the Level delta that
			// the reader will expect.
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.SkillId, value.SkillId);
			changed |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.Level, value.Level);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, SkillLevelSnapshot oldValue, ref SkillLevelSnapshot value)
		{
			// Example: SkillId 12 is unchanged and Level goes from 3 to 4; the bit is 1, so both
			// deltas are read against the old fields.
			if (stream.ReadBit())
			{
				DeltaPacker<int>.ReadFunc(stream, oldValue.SkillId, ref value.SkillId);
				DeltaPacker<ushort>.ReadFunc(stream, oldValue.Level, ref value.Level);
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
			Packer<SkillLevelSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<SkillLevelSnapshot> item = WriteDelta;
			// The same WriteDelta delegate goes to DeltaPacker and NativeDeltaPacker.
			DeltaPacker<SkillLevelSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<SkillLevelSnapshot>.RegisterWriter(item);
			Packer<SkillLevelSnapshot>.RegisterReader(Read);
			DeltaReadFunc<SkillLevelSnapshot> item2 = ReadDelta;
			DeltaPacker<SkillLevelSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<SkillLevelSnapshot>.RegisterReader(item2);
			PurrEquality.Override<SkillLevelSnapshot>();
		}
	}
}
