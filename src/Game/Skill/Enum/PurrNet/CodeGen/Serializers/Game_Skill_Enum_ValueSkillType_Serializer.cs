/*
 * Writes and reads ValueSkillType as its int on a BitPacker, either whole or as a delta from a
 * prior value, and registers these routines so the packers use them for this enum. WriteDelta sets
 * a flag bit, writes the int delta and clears the bit when the int did not change. ReadDelta
 * mirrors that by reading the bit first.
 */
using System.Runtime.CompilerServices;
using Game.Skill.Enum;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Skill_Enum_ValueSkillType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, ValueSkillType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref ValueSkillType value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// The cast does not validate the int, so a number outside the declared members passes
			// through unchanged.
			value = (ValueSkillType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, ValueSkillType oldValue, ValueSkillType value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, ValueSkillType oldValue, ref ValueSkillType value)
		{
			if (stream.ReadBit())
			{
				// Set bit: the int delta follows and is read against the old value cast to int.
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (ValueSkillType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<ValueSkillType>.RegisterWriter(Write);
			DeltaWriteFunc<ValueSkillType> item = WriteDelta;
			DeltaPacker<ValueSkillType>.RegisterWriter(item);
			NativeDeltaPacker<ValueSkillType>.RegisterWriter(item);
			Packer<ValueSkillType>.RegisterReader(Read);
			DeltaReadFunc<ValueSkillType> item2 = ReadDelta;
			DeltaPacker<ValueSkillType>.RegisterReader(item2);
			NativeDeltaPacker<ValueSkillType>.RegisterReader(item2);
		}
	}
}
