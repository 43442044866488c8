/*
 * Makes PlayerID arrays packable by PurrNet through a single PackCollections.RegisterArray call.
 */
using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class PurrNet_PlayerID_I__I__Serializer
	{
		/// <summary>
		/// RegisterPackers ties this method into PurrNet's packer registration.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterArray<global::PurrNet.PlayerID>();
		}
	}
}
