/*
 * Registers PurrNet list packing for List<ITick>, whose element type is an interface, through
 * PackCollections.RegisterList.
 */
using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_List_1_PurrNet_ITick__Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackCollections.RegisterList<global::PurrNet.ITick>();
		}
	}
}
