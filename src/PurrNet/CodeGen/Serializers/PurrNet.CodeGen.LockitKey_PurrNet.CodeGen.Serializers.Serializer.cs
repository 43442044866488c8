/*
 * Packs the LockitKey enum, a type in the global namespace, for PurrNet as an int, both whole and
 * as a delta behind a single change flag bit. Registration puts Write and Read into Packer and the
 * delta pair into DeltaPacker and NativeDeltaPacker.
 */
using PurrNet;
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class LockitKey_Serializer
	{
		/// <summary>
		/// global:: makes LockitKey resolve to the top-level type rather than to any same-named
		/// type reachable from the PurrNet namespace this class sits in.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, global::LockitKey value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref global::LockitKey value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// An int with no named member still casts to LockitKey unchanged.
			value = (global::LockitKey)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, global::LockitKey oldValue, global::LockitKey value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				// With no change the flag is cleared, so ReadDelta sees false and copies oldValue
				// without reading further.
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, global::LockitKey oldValue, ref global::LockitKey value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (global::LockitKey)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<global::LockitKey>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<global::LockitKey>)WriteDelta;

			DeltaPacker<global::LockitKey>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<global::LockitKey>.RegisterWriter(deltaWriteAction);

			Packer<global::LockitKey>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<global::LockitKey>)ReadDelta;

			DeltaPacker<global::LockitKey>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<global::LockitKey>.RegisterReader(deltaReadFunc);
		}
	}
}
