/*
 * Lets PurrNet pack EquipmentType by treating it as an int. Write and Read wrap Packer<int>, and
 * WriteDelta writes a change flag followed by the int delta. ReadDelta reads that flag to decide
 * between decoding a delta and reusing oldValue. Registration binds all four methods to Packer,
 * DeltaPacker and NativeDeltaPacker.
 */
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
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, EquipmentType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref EquipmentType value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			value = (EquipmentType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, EquipmentType oldValue, EquipmentType value)
		{
			// Reserved flag position, needed later to clear the flag when the int did not change.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				// Returning false tells the caller that this value contributed no change.
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, EquipmentType oldValue, ref EquipmentType value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				// The int delta is decoded relative to oldValue's int and then cast back, with no
				// range check.
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (EquipmentType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		/// <summary>
		/// Registers full and delta packers for EquipmentType.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			// Full writes and reads use the non-delta pair.
			Packer<EquipmentType>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<EquipmentType>)WriteDelta;

			DeltaPacker<EquipmentType>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<EquipmentType>.RegisterWriter(deltaWriteAction);

			Packer<EquipmentType>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EquipmentType>)ReadDelta;

			DeltaPacker<EquipmentType>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EquipmentType>.RegisterReader(deltaReadFunc);
		}
	}
}
