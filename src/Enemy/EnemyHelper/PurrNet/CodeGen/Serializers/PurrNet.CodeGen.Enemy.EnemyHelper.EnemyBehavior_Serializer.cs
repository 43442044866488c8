/*
 * Packs the EnemyBehavior enum for PurrNet through the int packers, either whole or as a delta
 * against an earlier value. WriteDelta puts a change flag ahead of the int delta, and ReadDelta
 * checks that flag first. The registration method gives all four methods to the full, delta and
 * native delta packer tables.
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
	public static partial class Enemy_EnemyHelper_EnemyBehavior_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, EnemyBehavior value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref EnemyBehavior value)
		{
			// The cast back is unchecked, so an int with no named member still arrives as an
			// EnemyBehavior. For example, 7 becomes (EnemyBehavior)7.
			int raw = default;
			Packer<int>.Read(stream, ref raw);
			value = (EnemyBehavior)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, EnemyBehavior oldValue, EnemyBehavior value)
		{
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
			if (!changed)
			{
				// When nothing changed, ReadDelta reads only the flag, so the stream must stop
				// just after the cleared flag or later fields would be misread.
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, EnemyBehavior oldValue, ref EnemyBehavior value)
		{
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (EnemyBehavior)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		/// <summary>
		/// Registers full and delta packers for EnemyBehavior.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<EnemyBehavior>.RegisterWriter(Write);
			// One delegate instance serves both the delta and native delta tables.
			var deltaWriteAction = (DeltaWriteFunc<EnemyBehavior>)WriteDelta;

			DeltaPacker<EnemyBehavior>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<EnemyBehavior>.RegisterWriter(deltaWriteAction);

			Packer<EnemyBehavior>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EnemyBehavior>)ReadDelta;

			DeltaPacker<EnemyBehavior>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EnemyBehavior>.RegisterReader(deltaReadFunc);
		}
	}
}
