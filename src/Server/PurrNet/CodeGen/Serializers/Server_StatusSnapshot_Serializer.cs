using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_StatusSnapshot_Serializer
	{
		/// <summary>
		/// Registers every packing path for StatusSnapshot; a writer without its matching reader
		/// would leave one direction of the wire unable to decode.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<StatusSnapshot> item = WriteDelta;
			DeltaPacker<StatusSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<StatusSnapshot>.RegisterWriter(item);
			Packer<StatusSnapshot>.RegisterReader(Read);
			DeltaReadFunc<StatusSnapshot> item2 = ReadDelta;
			DeltaPacker<StatusSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<StatusSnapshot>.RegisterReader(item2);
			// Copies of StatusSnapshot go through PurrCopy's override rather than the default copy
			// behaviour.
			PurrCopy.Override<StatusSnapshot>();
			PurrEquality.Override<StatusSnapshot>();
		}
	}
}
