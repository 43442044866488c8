/*
 * Serializes the nested GameManager.InventoryOperation enum for PurrNet as an int, either in full
 * or as a delta against an earlier value. Register_Type_Generated_PurrNet installs Write and Read
 * in Packer and the delta pair in DeltaPacker and NativeDeltaPacker. The delta form is one change
 * flag followed, when the flag is set, by the int delta.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Game_GameManager_InventoryOperation_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static void Write(BitPacker stream, GameManager.InventoryOperation value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static void Read(BitPacker stream, ref GameManager.InventoryOperation value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// For example, a received 2 becomes (GameManager.InventoryOperation)2 whether or not
			// the enum names that value, because the cast does not check range.
			value = (GameManager.InventoryOperation)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool WriteDelta(BitPacker stream, GameManager.InventoryOperation oldValue, GameManager.InventoryOperation value)
		{
			// The flag is written before the int delta so that ReadDelta can test it before
			// reading anything else.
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
		internal static void ReadDelta(BitPacker stream, GameManager.InventoryOperation oldValue, ref GameManager.InventoryOperation value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (GameManager.InventoryOperation)raw;
			}
			else
			{
				// A clear flag carries no payload, so the result is taken from oldValue.
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<GameManager.InventoryOperation>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<GameManager.InventoryOperation>)WriteDelta;

			DeltaPacker<GameManager.InventoryOperation>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<GameManager.InventoryOperation>.RegisterWriter(deltaWriteAction);

			Packer<GameManager.InventoryOperation>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<GameManager.InventoryOperation>)ReadDelta;

			DeltaPacker<GameManager.InventoryOperation>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<GameManager.InventoryOperation>.RegisterReader(deltaReadFunc);
		}
	}
}
