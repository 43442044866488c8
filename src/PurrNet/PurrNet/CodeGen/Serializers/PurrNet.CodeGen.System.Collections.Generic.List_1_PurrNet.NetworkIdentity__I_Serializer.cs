/*
 * Makes NetworkIdentity arrays packable by PurrNet by registering them with
 * PackCollections.RegisterArray.
 */
using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace PurrNet.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static class PurrNet_NetworkIdentity_I__I__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute marks this method for PurrNet's packer registration.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterArray<global::PurrNet.NetworkIdentity>();
		}
	}
}
