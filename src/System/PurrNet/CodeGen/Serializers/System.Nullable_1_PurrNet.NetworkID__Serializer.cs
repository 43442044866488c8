/*
 * Registers PurrNet packing for nullable NetworkID values through
 * PackCollections.RegisterNullable.
 */
using PurrNet;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace System.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Nullable_1_PurrNet_NetworkID__Serializer
	{
		/// <summary>
		/// Runs during PurrNet's packer registration because of its attribute.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterNullable<global::PurrNet.NetworkID>();
		}
	}
}
