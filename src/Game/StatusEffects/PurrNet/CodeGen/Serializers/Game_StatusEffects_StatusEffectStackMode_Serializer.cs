/*
 * Packs StatusEffectStackMode as its int, either whole or as a change from an earlier value, and
 * registers the four routines for the enum. Write and Read go straight through the int packers,
 * with a cast each way. The delta pair puts one flag bit ahead of the int delta, and drops back to
 * a single cleared bit when the int is unchanged.
 */
using System.Runtime.CompilerServices;
using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectStackMode_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, StatusEffectStackMode value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref StatusEffectStackMode value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// A cast from int keeps any number read, including one that no StatusEffectStackMode
			// member declares.
			value = (StatusEffectStackMode)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, StatusEffectStackMode oldValue, StatusEffectStackMode value)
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
		public static void ReadDelta(BitPacker stream, StatusEffectStackMode oldValue, ref StatusEffectStackMode value)
		{
			// Example: old 1, new 4; WriteDelta left the bit at 1, so the int delta is read
			// against 1 and cast back to the enum.
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (StatusEffectStackMode)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectStackMode>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectStackMode> item = WriteDelta;
			DeltaPacker<StatusEffectStackMode>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectStackMode>.RegisterWriter(item);
			Packer<StatusEffectStackMode>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectStackMode> item2 = ReadDelta;
			DeltaPacker<StatusEffectStackMode>.RegisterReader(item2);
			NativeDeltaPacker<StatusEffectStackMode>.RegisterReader(item2);
		}
	}
}
