using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_Trade_PlayerTradeListing_Serializer
	{
		/// <summary>
		/// PlayerTradeListing gets full, delta and native delta packers plus copy and equality
		/// overrides; dropping one leaves that path without the listing's own routine.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<PlayerTradeListing>.RegisterWriter(Write);
			DeltaWriteFunc<PlayerTradeListing> item = WriteDelta;
			DeltaPacker<PlayerTradeListing>.RegisterWriter(item);
			NativeDeltaPacker<PlayerTradeListing>.RegisterWriter(item);
			Packer<PlayerTradeListing>.RegisterReader(Read);
			DeltaReadFunc<PlayerTradeListing> item2 = ReadDelta;
			DeltaPacker<PlayerTradeListing>.RegisterReader(item2);
			NativeDeltaPacker<PlayerTradeListing>.RegisterReader(item2);
			// Copies of a listing use the override registered here.
			PurrCopy.Override<PlayerTradeListing>();
			PurrEquality.Override<PlayerTradeListing>();
		}
	}
}
