/*
 * Serializes the top-level ControlAnimationState enum for PurrNet as an int, whole or as a delta
 * against a previous value. Write and Read cast around Packer<int>. WriteDelta emits a change flag
 * and then the int delta, and ReadDelta undoes this by testing the flag first. The registration
 * method installs these methods in the full, delta and native delta tables.
 */
using PurrNet;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class ControlAnimationState_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, global::ControlAnimationState value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref global::ControlAnimationState value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// The cast is unchecked, so unknown ints pass through as they are.
			value = (global::ControlAnimationState)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, global::ControlAnimationState oldValue, global::ControlAnimationState value)
		{
			// The flag goes first so a reader can tell from one bit whether an int delta follows.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				// Clearing the flag matches ReadDelta's false branch, which reads no payload, so
				// later data in the stream stays aligned.
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, global::ControlAnimationState oldValue, ref global::ControlAnimationState value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (global::ControlAnimationState)raw;
			}
			else
			{
				// Unchanged values come from oldValue through Packer.Copy.
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<global::ControlAnimationState>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<global::ControlAnimationState>)WriteDelta;

			DeltaPacker<global::ControlAnimationState>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<global::ControlAnimationState>.RegisterWriter(deltaWriteAction);

			Packer<global::ControlAnimationState>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<global::ControlAnimationState>)ReadDelta;

			DeltaPacker<global::ControlAnimationState>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<global::ControlAnimationState>.RegisterReader(deltaReadFunc);
		}
	}
}
