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
	public static partial class Game_Slot_Enum_EquipmentType_Serializer
	{
		/// <summary>
		/// Registers full and delta packers for EquipmentType; the method bodies are in the other
		/// part of this partial class.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<EquipmentType>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<EquipmentType>)WriteDelta;

			DeltaPacker<EquipmentType>.RegisterWriter(deltaWriteAction);
			// The same delegate serves both delta packers, keeping their encodings identical.
			NativeDeltaPacker<EquipmentType>.RegisterWriter(deltaWriteAction);

			Packer<EquipmentType>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EquipmentType>)ReadDelta;

			DeltaPacker<EquipmentType>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EquipmentType>.RegisterReader(deltaReadFunc);
		}
	}
}
