/*
 * Packs the ClassType enum for PurrNet as an int, either in full or as a delta against an earlier
 * value. Full packing is a cast around Packer<int>, and the delta pair puts one change flag ahead
 * of the int delta. The registration method installs all four methods in Packer, DeltaPacker and
 * NativeDeltaPacker.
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
	public static partial class Game_Slot_Enum_ClassType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, ClassType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref ClassType value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// Any int read is cast without checking, so values outside the named members come
			// through unchanged.
			value = (ClassType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, ClassType oldValue, ClassType value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				// Clearing the flag keeps the stream aligned with ReadDelta, which reads nothing
				// more for this value when the flag is clear.
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, ClassType oldValue, ref ClassType value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (ClassType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		/// <summary>
		/// Registers full and delta packers for ClassType.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<ClassType>.RegisterWriter(Write);
			// The same delegate is registered for both delta tables below.
			var deltaWriteAction = (DeltaWriteFunc<ClassType>)WriteDelta;

			DeltaPacker<ClassType>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<ClassType>.RegisterWriter(deltaWriteAction);

			Packer<ClassType>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<ClassType>)ReadDelta;

			DeltaPacker<ClassType>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<ClassType>.RegisterReader(deltaReadFunc);
		}
	}
}
