/*
 * Registers dictionary packing with PurrNet for dictionaries keyed by
 * NetworkIdentity.InstanceGenericKey with MethodInfo values, using
 * PackCollections.RegisterDictionary.
 */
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
	public static class System_Collections_Generic_Dictionary_2_PurrNet_NetworkIdentity_InstanceGenericKey_System_Reflection_MethodInfo__Serializer
	{
		/// <summary>
		/// The RegisterPackers attribute makes this part of PurrNet's packer registration.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register()
		{
			global::PurrNet.Packing.PackCollections.RegisterDictionary<global::PurrNet.NetworkIdentity.InstanceGenericKey, global::System.Reflection.MethodInfo>();
		}
	}
}
