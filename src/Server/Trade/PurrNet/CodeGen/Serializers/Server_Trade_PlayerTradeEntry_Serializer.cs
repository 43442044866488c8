using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeEntry_Serializer
	{
		/// <summary>
		/// Registers PlayerTradeEntry for full and delta packing; both peers must register the same
		/// pairs to decode each other's data.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<PlayerTradeEntry>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeEntry> item = WriteDelta;
			DeltaPacker<PlayerTradeEntry>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeEntry>.RegisterWriter(item);
			Packer<PlayerTradeEntry>.RegisterReader(Read);
			DeltaReadFunc<PlayerTradeEntry> item2 = ReadDelta;
			DeltaPacker<PlayerTradeEntry>.RegisterReader(item2);
			// Only equality is overridden, so PurrCopy keeps its default handling for this type.
			NativeDeltaPacker<PlayerTradeEntry>.RegisterReader(item2);
			PurrEquality.Override<PlayerTradeEntry>();
		}
	}
}
