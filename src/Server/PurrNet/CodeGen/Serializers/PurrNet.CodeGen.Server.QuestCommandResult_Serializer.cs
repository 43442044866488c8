/*
 * Serializes QuestCommandResult for PurrNet as four fields in a fixed order: the Accepted bool,
 * then the Reason, quest snapshot and inventory snapshot strings. Each field is reached through
 * Purrnet_Get and Purrnet_Set accessors to the auto-property backing fields. Write and Read must
 * keep that order, because only the values go on the wire. WriteDelta sends one change flag and
 * then every field's delta. Registration installs the full and delta methods plus
 * PurrEquality.Override for the type.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Server.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Server_QuestCommandResult_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, QuestCommandResult value)
		{
			Packer<bool>.Write(stream, value.Purrnet_Get__Accepted_k__BackingField());
			Packer<string>.Write(stream, value.Purrnet_Get__Reason_k__BackingField());
			Packer<string>.Write(stream, value.Purrnet_Get__QuestSnapshotPayload_k__BackingField());
			Packer<string>.Write(stream, value.Purrnet_Get__InventorySnapshotPayload_k__BackingField());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref QuestCommandResult value)
		{
			// Each field is read into a temporary and then set, in the order Write used. Swapping
			// two string reads would mix up Reason and the payloads.
			bool temp0 = default;
			Packer<bool>.Read(stream, ref temp0);
			value.Purrnet_Set__Accepted_k__BackingField(temp0);
			string temp1 = default;
			Packer<string>.Read(stream, ref temp1);
			value.Purrnet_Set__Reason_k__BackingField(temp1);
			string temp2 = default;
			Packer<string>.Read(stream, ref temp2);
			value.Purrnet_Set__QuestSnapshotPayload_k__BackingField(temp2);
			string temp3 = default;
			Packer<string>.Read(stream, ref temp3);
			value.Purrnet_Set__InventorySnapshotPayload_k__BackingField(temp3);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, QuestCommandResult oldValue, QuestCommandResult value)
		{
			var changedStartedPos = stream.AdvanceOneBitAndSet();

			var changed = false;
			// |= is used instead of || so that every field's delta is still written after an
			// earlier field reports a change; short-circuiting would drop later fields from the
			// stream.
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.Purrnet_Get__Accepted_k__BackingField(), value.Purrnet_Get__Accepted_k__BackingField());
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__Reason_k__BackingField(), value.Purrnet_Get__Reason_k__BackingField());
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__QuestSnapshotPayload_k__BackingField(), value.Purrnet_Get__QuestSnapshotPayload_k__BackingField());
			changed |= DeltaPacker<string>.WriteFunc(stream, oldValue.Purrnet_Get__InventorySnapshotPayload_k__BackingField(), value.Purrnet_Get__InventorySnapshotPayload_k__BackingField());

			// For example, if only the Reason writer reports a change, changed is
			// false|true|false|false = true and the flag stays set. If no field reports a change,
			// the flag is cleared.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedStartedPos);
				return false;
			}

			return true;
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<QuestCommandResult>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<QuestCommandResult>)WriteDelta;

			DeltaPacker<QuestCommandResult>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<QuestCommandResult>.RegisterWriter(deltaWriteAction);

			Packer<QuestCommandResult>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<QuestCommandResult>)ReadDelta;

			DeltaPacker<QuestCommandResult>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<QuestCommandResult>.RegisterReader(deltaReadFunc);
			PurrEquality.Override<QuestCommandResult>();
		}
	}
}
