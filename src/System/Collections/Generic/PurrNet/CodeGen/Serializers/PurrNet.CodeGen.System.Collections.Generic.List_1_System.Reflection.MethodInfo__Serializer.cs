/*
 * Registers PurrNet list packing for List<MethodInfo>, which also serves as the value type of the
 * Type-keyed dictionary registration.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;
using System.Reflection;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_List_1_System_Reflection_MethodInfo__Serializer
	{
		/// <summary>
		/// Runs during PurrNet's packer registration because of its attribute.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterList<global::System.Reflection.MethodInfo>();
		}
	}
}
