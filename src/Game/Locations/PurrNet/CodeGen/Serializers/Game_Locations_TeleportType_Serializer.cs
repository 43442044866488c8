/*
 * Sends a TeleportType over a BitPacker as its underlying int, either whole or as a change from a
 * previous value, and registers the four routines for the type. Delta writes start with a flag bit
 * that is cleared again when the int is the same. Delta reads branch on that bit before touching
 * anything else.
 */
using System.Runtime.CompilerServices;
using Game.Locations;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Locations.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Locations_TeleportType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, TeleportType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref TeleportType value)
		{
			int raw = default;
			// Any int read here becomes a TeleportType by a plain cast, whether or not the enum
			// declares that value.
			Packer<int>.Read(stream, ref raw);
			value = (TeleportType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, TeleportType oldValue, TeleportType value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, TeleportType oldValue, ref TeleportType value)
		{
			// A clear bit means the writer found old and new equal, so no int follows and the old
			// value is copied.
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (TeleportType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<TeleportType>.RegisterWriter(Write);
			DeltaWriteFunc<TeleportType> item = WriteDelta;
			DeltaPacker<TeleportType>.RegisterWriter(item);
			NativeDeltaPacker<TeleportType>.RegisterWriter(item);
			Packer<TeleportType>.RegisterReader(Read);
			DeltaReadFunc<TeleportType> item2 = ReadDelta;
			DeltaPacker<TeleportType>.RegisterReader(item2);
			NativeDeltaPacker<TeleportType>.RegisterReader(item2);
		}
	}
}
