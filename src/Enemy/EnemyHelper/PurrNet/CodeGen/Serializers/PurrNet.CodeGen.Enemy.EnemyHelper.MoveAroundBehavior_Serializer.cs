/*
 * Makes MoveAroundBehavior transferable by PurrNet by handling it as an int. Write and Read cast
 * around the int packer, and the delta pair sends a single flag bit followed by the int delta only
 * when the int changed. The registration method wires the full pair into Packer and the delta pair
 * into both DeltaPacker and NativeDeltaPacker.
 */
using Enemy.EnemyHelper;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Enemy.EnemyHelper.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Enemy_EnemyHelper_MoveAroundBehavior_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, MoveAroundBehavior value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref MoveAroundBehavior value)
		{
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			// No range check happens here: any int that arrives, including one outside the named
			// members, is stored as the enum.
			value = (MoveAroundBehavior)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, MoveAroundBehavior oldValue, MoveAroundBehavior value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			// False from the int delta writer means no change, so the flag is cleared and the
			// method returns false to its caller.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, MoveAroundBehavior oldValue, ref MoveAroundBehavior value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (MoveAroundBehavior)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		/// <summary>
		/// Registers full and delta packers for MoveAroundBehavior.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<MoveAroundBehavior>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<MoveAroundBehavior>)WriteDelta;

			DeltaPacker<MoveAroundBehavior>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<MoveAroundBehavior>.RegisterWriter(deltaWriteAction);

			Packer<MoveAroundBehavior>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<MoveAroundBehavior>)ReadDelta;

			DeltaPacker<MoveAroundBehavior>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<MoveAroundBehavior>.RegisterReader(deltaReadFunc);
		}
	}
}
