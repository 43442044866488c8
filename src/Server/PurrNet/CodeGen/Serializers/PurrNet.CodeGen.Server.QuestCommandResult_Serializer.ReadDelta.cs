/*
 * Rebuilds a QuestCommandResult from a bit stream, relative to a previous value: one leading bit
 * chooses between decoding the Accepted flag and three strings, or taking oldValue whole.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;

namespace Server.PurrNet.CodeGen.Serializers
{
	// The reading half of the delta packer, registered beside WriteDelta.
	public static partial class Server_QuestCommandResult_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, QuestCommandResult oldValue, ref QuestCommandResult value)
		{
			// When this bit is false, nothing more is read for this value, so the stream's next
			// bits belong to whatever is read after it.
			var changed = stream.ReadBit();
			if (changed)
			{
				// Each field is read against oldValue's field, in WriteDelta's order.
				bool temp0 = default;
				// The reader expects no field tags, so reading these four fields in any other
				// order would misread every one after the first that moved.
				DeltaPacker<bool>.ReadFunc(stream, oldValue.Purrnet_Get__Accepted_k__BackingField(), ref temp0);
				value.Purrnet_Set__Accepted_k__BackingField(temp0);
				string temp1 = default;
				DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__Reason_k__BackingField(), ref temp1);
				value.Purrnet_Set__Reason_k__BackingField(temp1);
				string temp2 = default;
				DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__QuestSnapshotPayload_k__BackingField(), ref temp2);
				value.Purrnet_Set__QuestSnapshotPayload_k__BackingField(temp2);
				string temp3 = default;
				DeltaPacker<string>.ReadFunc(stream, oldValue.Purrnet_Get__InventorySnapshotPayload_k__BackingField(), ref temp3);
				value.Purrnet_Set__InventorySnapshotPayload_k__BackingField(temp3);
			}
			else
			{
				value = oldValue;
			}
		}
	}
}
