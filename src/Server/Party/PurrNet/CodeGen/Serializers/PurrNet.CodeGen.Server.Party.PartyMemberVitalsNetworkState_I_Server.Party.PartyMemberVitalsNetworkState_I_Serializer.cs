/*
 * Registers array packing for PartyMemberVitalsNetworkState with PurrNet, so
 * PartyMemberVitalsNetworkState[] values can be written and read.
 */
using Server.Party;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.Party.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class Server_Party_PartyMemberVitalsNetworkState_I__I__Serializer
	{
		/// <summary>
		/// Marked with RegisterPackers so that PurrNet runs it when it registers packers.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterArray<global::Server.Party.PartyMemberVitalsNetworkState>();
		}
	}
}
