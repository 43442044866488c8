using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeRequestEntry_Serializer
	{
		/// <summary>
		/// Packers for PlayerTradeRequestEntry; writer and reader registrations come in matching
		/// pairs so each encoded value can be decoded.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<PlayerTradeRequestEntry>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeRequestEntry> item = WriteDelta;
			DeltaPacker<PlayerTradeRequestEntry>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeRequestEntry>.RegisterWriter(item);
			Packer<PlayerTradeRequestEntry>.RegisterReader(Read);
			// One ReadDelta delegate serves both delta packers, so managed and native delta reads
			// stay consistent.
			DeltaReadFunc<PlayerTradeRequestEntry> item2 = ReadDelta;
			DeltaPacker<PlayerTradeRequestEntry>.RegisterReader(item2);
			NativeDeltaPacker<PlayerTradeRequestEntry>.RegisterReader(item2);
			// No PurrCopy override is registered for this type, only equality.
			PurrEquality.Override<PlayerTradeRequestEntry>();
		}
	}
}
