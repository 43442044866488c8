/*
 * Packs StatusEffectType as an int on a BitPacker, either whole or as a delta against a prior
 * value, and registers the routines with the packing layer. WriteDelta writes a flag bit and the
 * int delta, then clears the flag and drops the delta when the int writer reports no change.
 * ReadDelta reads the flag and either decodes the int against the old value or copies the old
 * value.
 */
using System.Runtime.CompilerServices;
using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, StatusEffectType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref StatusEffectType value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// The cast accepts any int, so a number that names no StatusEffectType member passes
			// through as it is.
			value = (StatusEffectType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, StatusEffectType oldValue, StatusEffectType value)
		{
			// The returned bit index is what the no-change branch uses to clear the flag.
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
		public static void ReadDelta(BitPacker stream, StatusEffectType oldValue, ref StatusEffectType value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (StatusEffectType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectType>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectType> item = WriteDelta;
			DeltaPacker<StatusEffectType>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectType>.RegisterWriter(item);
			Packer<StatusEffectType>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectType> item2 = ReadDelta;
			DeltaPacker<StatusEffectType>.RegisterReader(item2);
			NativeDeltaPacker<StatusEffectType>.RegisterReader(item2);
		}
	}
}
