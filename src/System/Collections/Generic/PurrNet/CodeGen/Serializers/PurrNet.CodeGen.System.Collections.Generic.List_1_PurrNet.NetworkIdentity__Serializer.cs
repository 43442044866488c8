/*
 * Registers PurrNet list packing for List<NetworkIdentity> through PackCollections.RegisterList.
 */
using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_List_1_PurrNet_NetworkIdentity__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute ties this method into PurrNet's packer registration.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackCollections.RegisterList<global::PurrNet.NetworkIdentity>();
		}
	}
}
