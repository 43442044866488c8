/*
 * Registers PurrNet hash set packing for HashSet<int> through PackCollections.RegisterHashSet.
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
	public static class System_Collections_Generic_HashSet_1_System_Int32__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute hooks this method into PurrNet's packer setup.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterHashSet<global::System.Int32>();
		}
	}
}
