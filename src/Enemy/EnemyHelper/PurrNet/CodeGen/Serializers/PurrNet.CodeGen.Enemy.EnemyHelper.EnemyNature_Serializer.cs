/*
 * Sends EnemyNature values over PurrNet as ints, either whole or as a change against a previous
 * value. Full reads and writes are casts around Packer<int>. Delta writes put one flag bit before
 * the int delta, and ReadDelta inspects that bit first. Register_Type_Generated_PurrNet installs
 * these methods for the full, delta and native delta packers.
 */
using Enemy.EnemyHelper;
using PurrNet.Pooling;
using PurrNet.Packing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using PurrNet;
using UnityEngine.Scripting;

namespace Enemy.EnemyHelper.PurrNet.CodeGen.Serializers
{
	[GeneratedByIL]
	[Preserve]
	[StructLayout(LayoutKind.Auto)]
	public static partial class Enemy_EnemyHelper_EnemyNature_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, EnemyNature value)
		{
			// The enum goes as its underlying integer.
			Packer<int>.Write(stream, (int)value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref EnemyNature value)
		{
			int raw = default;
			// The int read here is cast without a range check.
			Packer<int>.Read(stream, ref raw);
			value = (EnemyNature)raw;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, EnemyNature oldValue, EnemyNature value)
		{
			// Position of the change flag, kept so the flag can be cleared if the int delta turns
			// out unchanged.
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
		public static void ReadDelta(BitPacker stream, EnemyNature oldValue, ref EnemyNature value)
		{
			// A set flag means an int delta follows, read against oldValue as its base. A clear
			// flag means nothing else was written for this value.
			if (stream.ReadBit())
			{
				int raw = default;
				DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
				value = (EnemyNature)raw;
			}
			else
			{
				value = Packer.Copy(ref oldValue);
			}
		}

		/// <summary>
		/// Registers full and delta packers for EnemyNature.
		/// </summary>
		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<EnemyNature>.RegisterWriter(Write);
			var deltaWriteAction = (DeltaWriteFunc<EnemyNature>)WriteDelta;

			DeltaPacker<EnemyNature>.RegisterWriter(deltaWriteAction);
			NativeDeltaPacker<EnemyNature>.RegisterWriter(deltaWriteAction);

			Packer<EnemyNature>.RegisterReader(Read);
			var deltaReadFunc = (DeltaReadFunc<EnemyNature>)ReadDelta;

			DeltaPacker<EnemyNature>.RegisterReader(deltaReadFunc);
			NativeDeltaPacker<EnemyNature>.RegisterReader(deltaReadFunc);
		}
	}
}
