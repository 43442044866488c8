/*
 * Moves a StatusEffectTargetType through a BitPacker as its underlying int, either whole or as a
 * delta, and registers those routines for the type. The full form is the int alone. The delta form
 * is a flag bit, then the int delta if the value changed; otherwise WriteDelta rolls the stream
 * back to just the cleared bit, and ReadDelta reads that bit before anything else.
 */
using System.Runtime.CompilerServices;
using Game.StatusEffects;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.StatusEffects.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_StatusEffects_StatusEffectTargetType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, StatusEffectTargetType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref StatusEffectTargetType value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// Any int read here is cast to StatusEffectTargetType without checking it against the
			// declared members.
			value = (StatusEffectTargetType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, StatusEffectTargetType oldValue, StatusEffectTargetType value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			// Both sides are cast to int, so the comparison is on their numbers, and the int
			// writer's answer alone decides whether the flag is kept.
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, StatusEffectTargetType oldValue, ref StatusEffectTargetType value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (StatusEffectTargetType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusEffectTargetType>.RegisterWriter(Write);
			DeltaWriteFunc<StatusEffectTargetType> item = WriteDelta;
			DeltaPacker<StatusEffectTargetType>.RegisterWriter(item);
			NativeDeltaPacker<StatusEffectTargetType>.RegisterWriter(item);
			Packer<StatusEffectTargetType>.RegisterReader(Read);
			DeltaReadFunc<StatusEffectTargetType> item2 = ReadDelta;
			DeltaPacker<StatusEffectTargetType>.RegisterReader(item2);
			NativeDeltaPacker<StatusEffectTargetType>.RegisterReader(item2);
		}
	}
}
