/*
 * Packs the LocationsType enum as its int value, either whole or as a delta against an earlier
 * value, and registers those routines. WriteDelta puts a flag bit before the int delta and takes
 * it back when the int writer reports no change. ReadDelta reads that bit and then either reads
 * the int delta or copies the old value.
 */
using System.Runtime.CompilerServices;
using Game.Locations;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Locations.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Game_Locations_LocationsType_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, LocationsType value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref LocationsType value)
		{
			int raw = default;
			// The cast back does no range check, so an int that names no LocationsType member
			// still comes out as that number.
			Packer<int>.Read(stream, ref raw);
			value = (LocationsType)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, LocationsType oldValue, LocationsType value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			// Example: old and new are both 3, so the int writer reports no change and the stream
			// keeps just the cleared flag.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, LocationsType oldValue, ref LocationsType value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (LocationsType)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<LocationsType>.RegisterWriter(Write);
			DeltaWriteFunc<LocationsType> item = WriteDelta;
			DeltaPacker<LocationsType>.RegisterWriter(item);
			NativeDeltaPacker<LocationsType>.RegisterWriter(item);
			Packer<LocationsType>.RegisterReader(Read);
			DeltaReadFunc<LocationsType> item2 = ReadDelta;
			DeltaPacker<LocationsType>.RegisterReader(item2);
			NativeDeltaPacker<LocationsType>.RegisterReader(item2);
		}
	}
}
