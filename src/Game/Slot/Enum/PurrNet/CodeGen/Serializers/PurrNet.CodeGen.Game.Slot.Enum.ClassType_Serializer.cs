#pragma warning disable 162
using Game.Slot;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Pooling;

using UnityEngine.Scripting;

namespace Game.Slot.Enum.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Game_Slot_Enum_ClassType_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for ClassType; Write, Read and the delta methods are in
		/// the other partial part.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<ClassType>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<ClassType>)WriteDelta;

			DeltaPacker<ClassType>.RegisterWriter(deltaWriteAction);
			// One delegate for both delta packers keeps their output the same.
			NativeDeltaPacker<ClassType>.RegisterWriter(deltaWriteAction);

			Packer<ClassType>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<ClassType>)ReadDelta;

			DeltaPacker<ClassType>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<ClassType>.RegisterReader(deltaReadFunc);
		}
	}
}
