/*
 * Registers PurrNet list packing for List<PlayerID> through PackCollections.RegisterList.
 */
using PurrNet;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_List_1_PurrNet_PlayerID__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute hooks this method into PurrNet's packer setup.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterList<global::PurrNet.PlayerID>();
		}
	}
}
