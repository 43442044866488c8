/*
 * Packs a BuffSnapshotItem on a BitPacker, either whole or as a delta against an earlier item, and
 * registers the routines plus an equality override for the type. The item has fifteen fields:
 * ints, bytes, floats, bools and the EffectId string. The five type and mode fields are plain
 * bytes. Write and Read move the fields in one shared order, and WriteDelta and ReadDelta keep
 * that same order for the per-field deltas behind a single flag bit.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_BuffSnapshotItem_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, BuffSnapshotItem value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<int>.Write(stream, value.SourceSkillId);
			// EffectType through ValueSkillType are bytes, so they are packed with Packer<byte>
			// and no enum packer is involved.
			Packer<byte>.Write(stream, value.EffectType);
			Packer<byte>.Write(stream, value.TargetType);
			Packer<byte>.Write(stream, value.StackMode);
			Packer<byte>.Write(stream, value.AddAttribute);
			Packer<byte>.Write(stream, value.ValueSkillType);
			Packer<float>.Write(stream, value.Magnitude);
			Packer<float>.Write(stream, value.RemainingDuration);
			Packer<float>.Write(stream, value.TickInterval);
			Packer<byte>.Write(stream, value.Stacks);
			Packer<byte>.Write(stream, value.MaxStacks);
			Packer<bool>.Write(stream, value.CanRefreshDuration);
			Packer<bool>.Write(stream, value.IsSystemEffect);
			Packer<int>.Write(stream, value.SourceInstanceId);
			// The string is the last field in both Write and Read.
			Packer<string>.Write(stream, value.EffectId);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref BuffSnapshotItem value)
		{
			Packer<int>.Read(stream, ref value.SourceSkillId);
			Packer<byte>.Read(stream, ref value.EffectType);
			Packer<byte>.Read(stream, ref value.TargetType);
			Packer<byte>.Read(stream, ref value.StackMode);
			Packer<byte>.Read(stream, ref value.AddAttribute);
			Packer<byte>.Read(stream, ref value.ValueSkillType);
			Packer<float>.Read(stream, ref value.Magnitude);
			Packer<float>.Read(stream, ref value.RemainingDuration);
			Packer<float>.Read(stream, ref value.TickInterval);
			Packer<byte>.Read(stream, ref value.Stacks);
			Packer<byte>.Read(stream, ref value.MaxStacks);
			Packer<bool>.Read(stream, ref value.CanRefreshDuration);
			Packer<bool>.Read(stream, ref value.IsSystemEffect);
			Packer<int>.Read(stream, ref value.SourceInstanceId);
			// Each Read must use the type that Write used for its field; reading SourceInstanceId
			// as a short, say, would misalign EffectId and everything after it.
			Packer<string>.Read(stream, ref value.EffectId);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, BuffSnapshotItem oldValue, BuffSnapshotItem value)
		{
			// The flag bit is set before any field delta so that the reader can test it first; the
			// saved index lets the no-change path find it again.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// Fifteen field deltas follow; |= evaluates each call, so every field's delta is
			// written whatever the earlier results were, which is what ReadDelta expects.
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.SourceSkillId, value.SourceSkillId);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.EffectType, value.EffectType);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.TargetType, value.TargetType);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.StackMode, value.StackMode);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.AddAttribute, value.AddAttribute);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.ValueSkillType, value.ValueSkillType);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Magnitude, value.Magnitude);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.RemainingDuration, value.RemainingDuration);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.TickInterval, value.TickInterval);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.Stacks, value.Stacks);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.MaxStacks, value.MaxStacks);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.CanRefreshDuration, value.CanRefreshDuration);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsSystemEffect, value.IsSystemEffect);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.SourceInstanceId, value.SourceInstanceId);
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.EffectId, value.EffectId);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			// Example: only Stacks moved from 2 to 3; the Stacks writer reported it, so the flag
			// stays at 1 with all fifteen deltas behind it.
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, BuffSnapshotItem oldValue, ref BuffSnapshotItem value)
		{
			// The flag bit is read before any field, matching the order in which WriteDelta wrote
			// them.
			if (stream.ReadBit())
			{
				DeltaPacker<int>.ReadFunc(stream, oldValue.SourceSkillId, ref value.SourceSkillId);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.EffectType, ref value.EffectType);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.TargetType, ref value.TargetType);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.StackMode, ref value.StackMode);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.AddAttribute, ref value.AddAttribute);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.ValueSkillType, ref value.ValueSkillType);
				DeltaPacker<float>.ReadFunc(stream, oldValue.Magnitude, ref value.Magnitude);
				DeltaPacker<float>.ReadFunc(stream, oldValue.RemainingDuration, ref value.RemainingDuration);
				DeltaPacker<float>.ReadFunc(stream, oldValue.TickInterval, ref value.TickInterval);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.Stacks, ref value.Stacks);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.MaxStacks, ref value.MaxStacks);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.CanRefreshDuration, ref value.CanRefreshDuration);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.IsSystemEffect, ref value.IsSystemEffect);
				DeltaPacker<int>.ReadFunc(stream, oldValue.SourceInstanceId, ref value.SourceInstanceId);
				DeltaPacker<string>.ReadFunc(stream, oldValue.EffectId, ref value.EffectId);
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
			Packer<BuffSnapshotItem>.RegisterWriter(Write);
			// The same delegate serves both DeltaPacker and NativeDeltaPacker, so both produce the
			// same delta layout.
			DeltaWriteFunc<BuffSnapshotItem> item = WriteDelta;
			DeltaPacker<BuffSnapshotItem>.RegisterWriter(item);
			NativeDeltaPacker<BuffSnapshotItem>.RegisterWriter(item);
			Packer<BuffSnapshotItem>.RegisterReader(Read);
			DeltaReadFunc<BuffSnapshotItem> item2 = ReadDelta;
			DeltaPacker<BuffSnapshotItem>.RegisterReader(item2);
			NativeDeltaPacker<BuffSnapshotItem>.RegisterReader(item2);
			// Equality for BuffSnapshotItem is overridden next to its packers.
			PurrEquality.Override<BuffSnapshotItem>();
		}
	}
}
