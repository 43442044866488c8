/*
 * Packs a QuestSnapshotItem on a BitPacker, either whole or as a delta against an earlier item,
 * and registers the routines and an equality override. Its nine fields mix int, short, ushort and
 * bool values. Write and Read take them in one order, and the delta pair follows that order behind
 * a single flag bit. WriteDelta returns whether any field differed, and ReadDelta either reads all
 * nine deltas or copies the old item.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_QuestSnapshotItem_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, QuestSnapshotItem value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<int>.Write(stream, value.QuestId);
			Packer<short>.Write(stream, value.CurrentCondition);
			Packer<int>.Write(stream, value.RewardNpcId);
			Packer<bool>.Write(stream, value.ProgressCondition);
			Packer<bool>.Write(stream, value.IsRewarded);
			Packer<bool>.Write(stream, value.IsComplete);
			// The two counts are ushort, so each holds 0 to 65535; wider values do not fit the
			// field.
			Packer<ushort>.Write(stream, value.CurrentEnemyCount);
			Packer<ushort>.Write(stream, value.CurrentItemCount);
			// PendingStepRewardConditionIndex is a signed short, so it can carry negative numbers,
			// unlike the ushort counts above.
			Packer<short>.Write(stream, value.PendingStepRewardConditionIndex);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref QuestSnapshotItem value)
		{
			Packer<int>.Read(stream, ref value.QuestId);
			Packer<short>.Read(stream, ref value.CurrentCondition);
			Packer<int>.Read(stream, ref value.RewardNpcId);
			Packer<bool>.Read(stream, ref value.ProgressCondition);
			Packer<bool>.Read(stream, ref value.IsRewarded);
			Packer<bool>.Read(stream, ref value.IsComplete);
			Packer<ushort>.Read(stream, ref value.CurrentEnemyCount);
			Packer<ushort>.Read(stream, ref value.CurrentItemCount);
			// Reading any field with a different type from Write, such as int for this short,
			// would shift every read that follows in the stream.
			Packer<short>.Read(stream, ref value.PendingStepRewardConditionIndex);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, QuestSnapshotItem oldValue, QuestSnapshotItem value)
		{
			// The flag is set first; the returned index lets the no-change path clear it and trim
			// the stream.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// With |= each of the nine field writers runs, so the stream holds all nine deltas
			// whenever the flag stays set.
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.QuestId, value.QuestId);
			changed |= DeltaPacker<short>.WriteFunc(stream, oldValue.CurrentCondition, value.CurrentCondition);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.RewardNpcId, value.RewardNpcId);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.ProgressCondition, value.ProgressCondition);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsRewarded, value.IsRewarded);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsComplete, value.IsComplete);
			changed |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.CurrentEnemyCount, value.CurrentEnemyCount);
			changed |= DeltaPacker<ushort>.WriteFunc(stream, oldValue.CurrentItemCount, value.CurrentItemCount);
			changed |= DeltaPacker<short>.WriteFunc(stream, oldValue.PendingStepRewardConditionIndex, value.PendingStepRewardConditionIndex);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			// Example: only IsComplete went from false to true; its writer reports the change, and
			// the method returns true with the flag kept.
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, QuestSnapshotItem oldValue, ref QuestSnapshotItem value)
		{
			// This bit is read before any field, matching WriteDelta; a set bit means all nine
			// deltas follow.
			if (stream.ReadBit())
			{
				DeltaPacker<int>.ReadFunc(stream, oldValue.QuestId, ref value.QuestId);
				DeltaPacker<short>.ReadFunc(stream, oldValue.CurrentCondition, ref value.CurrentCondition);
				DeltaPacker<int>.ReadFunc(stream, oldValue.RewardNpcId, ref value.RewardNpcId);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.ProgressCondition, ref value.ProgressCondition);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.IsRewarded, ref value.IsRewarded);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.IsComplete, ref value.IsComplete);
				DeltaPacker<ushort>.ReadFunc(stream, oldValue.CurrentEnemyCount, ref value.CurrentEnemyCount);
				DeltaPacker<ushort>.ReadFunc(stream, oldValue.CurrentItemCount, ref value.CurrentItemCount);
				DeltaPacker<short>.ReadFunc(stream, oldValue.PendingStepRewardConditionIndex, ref value.PendingStepRewardConditionIndex);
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
			Packer<QuestSnapshotItem>.RegisterWriter(Write);
			// One delegate is registered with both DeltaPacker and NativeDeltaPacker.
			DeltaWriteFunc<QuestSnapshotItem> item = WriteDelta;
			DeltaPacker<QuestSnapshotItem>.RegisterWriter(item);
			NativeDeltaPacker<QuestSnapshotItem>.RegisterWriter(item);
			Packer<QuestSnapshotItem>.RegisterReader(Read);
			DeltaReadFunc<QuestSnapshotItem> item2 = ReadDelta;
			DeltaPacker<QuestSnapshotItem>.RegisterReader(item2);
			NativeDeltaPacker<QuestSnapshotItem>.RegisterReader(item2);
			PurrEquality.Override<QuestSnapshotItem>();
		}
	}
}
