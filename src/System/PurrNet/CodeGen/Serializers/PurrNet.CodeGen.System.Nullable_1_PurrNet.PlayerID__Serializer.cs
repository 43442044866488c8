/*
 * Registers PurrNet packing for nullable PlayerID values through PackCollections.RegisterNullable.
 */
using PurrNet;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace System.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Nullable_1_PurrNet_PlayerID__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute hooks this method into PurrNet's packer setup.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterNullable<global::PurrNet.PlayerID>();
		}
	}
}
