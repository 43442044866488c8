using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_BuffSnapshot_Serializer
	{
		/// <summary>
		/// Registers BuffSnapshot for full and delta packing, with copy and equality overrides.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<BuffSnapshot>.RegisterWriter(Write);
			DeltaWriteFunc<BuffSnapshot> item = WriteDelta;
			DeltaPacker<BuffSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<BuffSnapshot>.RegisterWriter(item);
			Packer<BuffSnapshot>.RegisterReader(Read);
			DeltaReadFunc<BuffSnapshot> item2 = ReadDelta;
			DeltaPacker<BuffSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<BuffSnapshot>.RegisterReader(item2);
			// The copy override is registered before the equality override, matching the other
			// snapshot serializers.
			PurrCopy.Override<BuffSnapshot>();
			PurrEquality.Override<BuffSnapshot>();
		}
	}
}
