/*
 * Packs a StatusSnapshot on a BitPacker, either whole or as a delta against an earlier snapshot,
 * and registers the routines with copy and equality overrides. The snapshot has twenty-five
 * fields: a uint Sequence, int and float stats, a long PvpFlagUntilUnixSeconds, the IsDead flag, a
 * byte Location, a Vector3 Position and a SkillLevelSnapshot array. Write and Read walk the fields
 * in one fixed order. WriteDelta and ReadDelta repeat that order for the per-field deltas behind a
 * single flag bit, which WriteDelta clears when nothing moved.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Server.PurrNet.CodeGen.Serializers
{
	[Preserve]
	[GeneratedByIL]
	public static partial class Server_StatusSnapshot_Serializer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(BitPacker stream, StatusSnapshot value)
		{
			// The fields in declaration order; the readers keep that order.
			Packer<uint>.Write(stream, value.Sequence);
			// Level is an int here, while SkillLevelSnapshot keeps its own Level as a ushort.
			Packer<int>.Write(stream, value.Level);
			Packer<int>.Write(stream, value.CurrentHp);
			Packer<int>.Write(stream, value.MaxHp);
			Packer<int>.Write(stream, value.CurrentMp);
			Packer<int>.Write(stream, value.MaxMp);
			Packer<int>.Write(stream, value.CurrentExp);
			// CurrentExpMax is a float while CurrentExp is an int; the reader must use the same
			// types, or every later field shifts.
			Packer<float>.Write(stream, value.CurrentExpMax);
			Packer<int>.Write(stream, value.CurrentSp);
			Packer<int>.Write(stream, value.Karma);
			Packer<int>.Write(stream, value.PvpKills);
			Packer<int>.Write(stream, value.PkKills);
			// PvpFlagUntilUnixSeconds is a long, the only 64-bit integer field here.
			Packer<long>.Write(stream, value.PvpFlagUntilUnixSeconds);
			Packer<int>.Write(stream, value.LevelAtk);
			Packer<int>.Write(stream, value.LevelDef);
			Packer<int>.Write(stream, value.LevelAccuracy);
			Packer<int>.Write(stream, value.LevelEvasion);
			// The four Level stats from here on are floats; the four before them are ints.
			Packer<float>.Write(stream, value.LevelCriticalRate);
			Packer<float>.Write(stream, value.LevelAttackSpeed);
			Packer<float>.Write(stream, value.LevelAttackRange);
			Packer<float>.Write(stream, value.LevelMoveSpeed);
			Packer<bool>.Write(stream, value.IsDead);
			// Location is a raw byte, so it holds 0 to 255 and is not packed through any enum
			// packer.
			Packer<byte>.Write(stream, value.Location);
			// Position goes through the packer registered for UnityEngine.Vector3.
			Packer<global::UnityEngine.Vector3>.Write(stream, value.Position);
			// SkillLevels is packed through Packer<SkillLevelSnapshot[]>, so each element uses
			// whatever is registered for SkillLevelSnapshot.
			Packer<global::Server.SkillLevelSnapshot[]>.Write(stream, value.SkillLevels);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Read(BitPacker stream, ref StatusSnapshot value)
		{
			// Same order and types as Write; adding a field to one side only would leave every
			// following field read from the wrong bits.
			Packer<uint>.Read(stream, ref value.Sequence);
			Packer<int>.Read(stream, ref value.Level);
			Packer<int>.Read(stream, ref value.CurrentHp);
			Packer<int>.Read(stream, ref value.MaxHp);
			Packer<int>.Read(stream, ref value.CurrentMp);
			Packer<int>.Read(stream, ref value.MaxMp);
			Packer<int>.Read(stream, ref value.CurrentExp);
			Packer<float>.Read(stream, ref value.CurrentExpMax);
			Packer<int>.Read(stream, ref value.CurrentSp);
			Packer<int>.Read(stream, ref value.Karma);
			Packer<int>.Read(stream, ref value.PvpKills);
			Packer<int>.Read(stream, ref value.PkKills);
			Packer<long>.Read(stream, ref value.PvpFlagUntilUnixSeconds);
			Packer<int>.Read(stream, ref value.LevelAtk);
			Packer<int>.Read(stream, ref value.LevelDef);
			Packer<int>.Read(stream, ref value.LevelAccuracy);
			Packer<int>.Read(stream, ref value.LevelEvasion);
			Packer<float>.Read(stream, ref value.LevelCriticalRate);
			Packer<float>.Read(stream, ref value.LevelAttackSpeed);
			Packer<float>.Read(stream, ref value.LevelAttackRange);
			Packer<float>.Read(stream, ref value.LevelMoveSpeed);
			Packer<bool>.Read(stream, ref value.IsDead);
			Packer<byte>.Read(stream, ref value.Location);
			Packer<global::UnityEngine.Vector3>.Read(stream, ref value.Position);
			Packer<global::Server.SkillLevelSnapshot[]>.Read(stream, ref value.SkillLevels);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool WriteDelta(BitPacker stream, StatusSnapshot oldValue, StatusSnapshot value)
		{
			// The flag bit is set before the twenty-five deltas, and its index is kept for the
			// no-change rollback.
			int changedBitPos = stream.AdvanceOneBitAndSet();
			bool changed = default;
			// |= evaluates every writer, so all twenty-five deltas are written regardless of which
			// ones reported a change.
			changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.Sequence, value.Sequence);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Level, value.Level);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.CurrentHp, value.CurrentHp);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.MaxHp, value.MaxHp);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.CurrentMp, value.CurrentMp);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.MaxMp, value.MaxMp);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.CurrentExp, value.CurrentExp);
			// CurrentExpMax goes through the float delta writer, unlike the int fields around it.
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.CurrentExpMax, value.CurrentExpMax);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.CurrentSp, value.CurrentSp);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.Karma, value.Karma);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.PvpKills, value.PvpKills);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.PkKills, value.PkKills);
			changed |= DeltaPacker<long>.WriteFunc(stream, oldValue.PvpFlagUntilUnixSeconds, value.PvpFlagUntilUnixSeconds);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.LevelAtk, value.LevelAtk);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.LevelDef, value.LevelDef);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.LevelAccuracy, value.LevelAccuracy);
			changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.LevelEvasion, value.LevelEvasion);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.LevelCriticalRate, value.LevelCriticalRate);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.LevelAttackSpeed, value.LevelAttackSpeed);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.LevelAttackRange, value.LevelAttackRange);
			changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.LevelMoveSpeed, value.LevelMoveSpeed);
			changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsDead, value.IsDead);
			changed |= DeltaPacker<byte>.WriteFunc(stream, oldValue.Location, value.Location);
			// Position and SkillLevels rely on the delta writers registered for Vector3 and
			// SkillLevelSnapshot[].
			changed |= DeltaPacker<global::UnityEngine.Vector3>.WriteFunc(stream, oldValue.Position, value.Position);
			changed |= DeltaPacker<global::Server.SkillLevelSnapshot[]>.WriteFunc(stream, oldValue.SkillLevels, value.SkillLevels);
			// Nothing changed: only the cleared bit stays.
			if (!changed)
			{
				stream.ResetFlagAtAndMovePosition(changedBitPos);
				return false;
			}
			// Example: CurrentHp goes from 500 to 430 and nothing else changes; the CurrentHp
			// writer reports it, so the method returns true with the flag kept.
			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadDelta(BitPacker stream, StatusSnapshot oldValue, ref StatusSnapshot value)
		{
			// The flag is read before any field; a clear bit means none of the twenty-five deltas
			// follow.
			if (stream.ReadBit())
			{
				DeltaPacker<uint>.ReadFunc(stream, oldValue.Sequence, ref value.Sequence);
				DeltaPacker<int>.ReadFunc(stream, oldValue.Level, ref value.Level);
				DeltaPacker<int>.ReadFunc(stream, oldValue.CurrentHp, ref value.CurrentHp);
				DeltaPacker<int>.ReadFunc(stream, oldValue.MaxHp, ref value.MaxHp);
				DeltaPacker<int>.ReadFunc(stream, oldValue.CurrentMp, ref value.CurrentMp);
				DeltaPacker<int>.ReadFunc(stream, oldValue.MaxMp, ref value.MaxMp);
				DeltaPacker<int>.ReadFunc(stream, oldValue.CurrentExp, ref value.CurrentExp);
				DeltaPacker<float>.ReadFunc(stream, oldValue.CurrentExpMax, ref value.CurrentExpMax);
				DeltaPacker<int>.ReadFunc(stream, oldValue.CurrentSp, ref value.CurrentSp);
				DeltaPacker<int>.ReadFunc(stream, oldValue.Karma, ref value.Karma);
				DeltaPacker<int>.ReadFunc(stream, oldValue.PvpKills, ref value.PvpKills);
				DeltaPacker<int>.ReadFunc(stream, oldValue.PkKills, ref value.PkKills);
				// The long field is read with DeltaPacker<long>, matching the type the writer
				// used.
				DeltaPacker<long>.ReadFunc(stream, oldValue.PvpFlagUntilUnixSeconds, ref value.PvpFlagUntilUnixSeconds);
				DeltaPacker<int>.ReadFunc(stream, oldValue.LevelAtk, ref value.LevelAtk);
				DeltaPacker<int>.ReadFunc(stream, oldValue.LevelDef, ref value.LevelDef);
				DeltaPacker<int>.ReadFunc(stream, oldValue.LevelAccuracy, ref value.LevelAccuracy);
				DeltaPacker<int>.ReadFunc(stream, oldValue.LevelEvasion, ref value.LevelEvasion);
				DeltaPacker<float>.ReadFunc(stream, oldValue.LevelCriticalRate, ref value.LevelCriticalRate);
				DeltaPacker<float>.ReadFunc(stream, oldValue.LevelAttackSpeed, ref value.LevelAttackSpeed);
				DeltaPacker<float>.ReadFunc(stream, oldValue.LevelAttackRange, ref value.LevelAttackRange);
				DeltaPacker<float>.ReadFunc(stream, oldValue.LevelMoveSpeed, ref value.LevelMoveSpeed);
				DeltaPacker<bool>.ReadFunc(stream, oldValue.IsDead, ref value.IsDead);
				DeltaPacker<byte>.ReadFunc(stream, oldValue.Location, ref value.Location);
				// Position and SkillLevels are decoded against the old snapshot's vector and
				// array.
				DeltaPacker<global::UnityEngine.Vector3>.ReadFunc(stream, oldValue.Position, ref value.Position);
				DeltaPacker<global::Server.SkillLevelSnapshot[]>.ReadFunc(stream, oldValue.SkillLevels, ref value.SkillLevels);
			}
			else
			{
				// Unchanged: a copy of the old value, sharing nothing with it.
				value = Packer.Copy(ref oldValue);
			}
		}

		[RegisterPackers(-1)]
		internal static void Register_Type_Generated_PurrNet()
		{
			Packer<StatusSnapshot>.RegisterWriter(Write);
			// WriteDelta is registered with both DeltaPacker and NativeDeltaPacker through one
			// delegate.
			DeltaWriteFunc<StatusSnapshot> item = WriteDelta;
			DeltaPacker<StatusSnapshot>.RegisterWriter(item);
			NativeDeltaPacker<StatusSnapshot>.RegisterWriter(item);
			Packer<StatusSnapshot>.RegisterReader(Read);
			DeltaReadFunc<StatusSnapshot> item2 = ReadDelta;
			DeltaPacker<StatusSnapshot>.RegisterReader(item2);
			NativeDeltaPacker<StatusSnapshot>.RegisterReader(item2);
			// StatusSnapshot gets a copy override as well as an equality override; it holds the
			// SkillLevels array.
			PurrCopy.Override<StatusSnapshot>();
			PurrEquality.Override<StatusSnapshot>();
		}
	}
}
