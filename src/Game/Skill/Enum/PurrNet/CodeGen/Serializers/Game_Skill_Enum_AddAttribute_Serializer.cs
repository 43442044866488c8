/*
 * Packs the AddAttribute enum as an int through the int packers, either whole or as a delta
 * against an older value, and registers these routines for AddAttribute. The delta form is one
 * flag bit, followed by the int delta only when the int differs. ReadDelta reads the bit to decide
 * between decoding the int and copying the old value.
 */
using System.Runtime.CompilerServices;
using Game.Skill.Enum;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Skill_Enum_AddAttribute_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, AddAttribute value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref AddAttribute value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// No check is made that raw names an AddAttribute member; the cast keeps any int as it
			// is.
			value = (AddAttribute)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, AddAttribute oldValue, AddAttribute value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			// The enum is compared as its int, so two values with the same number count as
			// unchanged.
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, AddAttribute oldValue, ref AddAttribute value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (AddAttribute)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<AddAttribute>.RegisterWriter(Write);
			DeltaWriteFunc<AddAttribute> item = WriteDelta;
			DeltaPacker<AddAttribute>.RegisterWriter(item);
			NativeDeltaPacker<AddAttribute>.RegisterWriter(item);
			Packer<AddAttribute>.RegisterReader(Read);
			DeltaReadFunc<AddAttribute> item2 = ReadDelta;
			DeltaPacker<AddAttribute>.RegisterReader(item2);
			NativeDeltaPacker<AddAttribute>.RegisterReader(item2);
		}
	}
}
