/*
 * Registers PurrNet list packing for List<StatusEffectController> through
 * PackCollections.RegisterList.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using PurrNet.Packing;
using UnityEngine;
using Game.StatusEffects;
using UnityEngine.Scripting;

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class System_Collections_Generic_List_1_Game_StatusEffects_StatusEffectController__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute makes this part of PurrNet's packer registration.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterList<global::Game.StatusEffects.StatusEffectController>();
		}
	}
}
