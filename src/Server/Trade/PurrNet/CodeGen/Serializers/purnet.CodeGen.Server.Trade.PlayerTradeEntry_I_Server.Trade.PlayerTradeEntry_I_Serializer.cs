/*
 * Registers array packing for PlayerTradeEntry, so PurrNet can pack PlayerTradeEntry[] values.
 */
using Server.Trade;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Trade.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class Server_Trade_PlayerTradeEntry_I__I__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute hooks this method into PurrNet's packer setup.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterArray<global::Server.Trade.PlayerTradeEntry>();
		}
	}
}
