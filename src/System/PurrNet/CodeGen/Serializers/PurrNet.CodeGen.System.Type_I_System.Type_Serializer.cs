/*
 * Registers PurrNet array packing for System.Type[] through PackCollections.RegisterArray.
 */
#pragma warning disable 162

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using global::PurrNet.Packing;
using global::UnityEngine;
using global::UnityEngine.Scripting;

namespace System.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Type_I__I__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute makes PurrNet call this method while it sets up its
		/// packers.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			PackCollections.RegisterArray<global::System.Type>();
		}
	}
}
