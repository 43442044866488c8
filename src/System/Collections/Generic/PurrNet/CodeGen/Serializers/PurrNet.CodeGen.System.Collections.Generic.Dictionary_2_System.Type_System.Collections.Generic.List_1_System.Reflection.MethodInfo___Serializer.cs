/*
 * Registers PurrNet dictionary packing for dictionaries from System.Type to List<MethodInfo>.
 */
using System;
using System.Collections.Generic;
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
	public static class System_Collections_Generic_Dictionary_2_System_Type_System_Collections_Generic_List_1_System_Reflection_MethodInfo___Serializer
	{
		[RegisterPackers(-1)]
		internal static void Register()
		{
			// The value type List<MethodInfo> is also registered on its own in the file that calls
			// RegisterList<MethodInfo>.
			global::PurrNet.Packing.PackCollections.RegisterDictionary<global::System.Type, global::System.Collections.Generic.List<global::System.Reflection.MethodInfo>>();
		}
	}
}
