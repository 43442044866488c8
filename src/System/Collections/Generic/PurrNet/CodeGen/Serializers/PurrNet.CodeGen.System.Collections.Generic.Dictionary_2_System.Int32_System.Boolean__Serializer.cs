/*
 * Registers PurrNet dictionary packing for Dictionary<int, bool> through
 * PackCollections.RegisterDictionary.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_Dictionary_2_System_Int32_System_Boolean__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute makes PurrNet run this method while it sets up its
		/// packers.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterDictionary<global::System.Int32, global::System.Boolean>();
		}
	}
}
