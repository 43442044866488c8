/*
 * Packs PendingPlayerAutoAttackExecution values with eight fields: ExecutionId, ForceAttack, a
 * HeroIdentity Target, IsCritical, AttackIndex, AttackPower, Accuracy and FlinchValue. Writers
 * read the fields directly, while readers store into them through UnsafeAccessor methods that each
 * return a ref to one named field. Write and Read carry all eight with no null step. WriteDelta
 * and ReadDelta prefix a change bit and encode each field against an older value.
 * Register_Type_Generated_PurrNet installs the four methods and applies PurrCopy and PurrEquality
 * overrides.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Server;
using VContainer;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;
using Game.Skill;
using PurrNet;

namespace Server.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_HeroCombatNetwork_PendingPlayerAutoAttackExecution_Serializer {
        // The fields are readonly: the readers reach them by name, as the weaver's IL stores into them.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "ExecutionId")]
        private static extern ref int ExecutionIdField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        /// <summary>
        /// The parameter is by ref, as a value type requires, so the returned ref lands in the
        /// caller's storage and not in a copy.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "ForceAttack")]
        private static extern ref bool ForceAttackField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        /// <summary>
        /// The Name string and the return type must match the field exactly, here a HeroIdentity. A
        /// mismatch throws at the first call rather than failing the build.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Target")]
        private static extern ref global::Server.HeroIdentity TargetField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "IsCritical")]
        private static extern ref bool IsCriticalField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackIndex")]
        private static extern ref int AttackIndexField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackPower")]
        private static extern ref float AttackPowerField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Accuracy")]
        private static extern ref float AccuracyField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "FlinchValue")]
        private static extern ref float FlinchValueField(ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value);

        /// <summary>
        /// Writes eight values per call with no presence flag. Two bools sit among the ints and
        /// floats, and Read must take them in the same positions.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Write(BitPacker stream, global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value) {
            // The fields in declaration order; the readers keep that order.
            Packer<int>.Write(stream, value.ExecutionId);
            Packer<bool>.Write(stream, value.ForceAttack);
            // Target goes through Packer<HeroIdentity>, which decides how that value is encoded.
            Packer<global::Server.HeroIdentity>.Write(stream, value.Target);
            Packer<bool>.Write(stream, value.IsCritical);
            Packer<int>.Write(stream, value.AttackIndex);
            Packer<float>.Write(stream, value.AttackPower);
            Packer<float>.Write(stream, value.Accuracy);
            Packer<float>.Write(stream, value.FlinchValue);
        }

        /// <summary>
        /// Same eight steps as Write in the same order. Each value is stored through its accessor's
        /// ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Read(BitPacker stream, ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value) {
            Packer<int>.Read(stream, ref ExecutionIdField(ref value));
            Packer<bool>.Read(stream, ref ForceAttackField(ref value));
            Packer<global::Server.HeroIdentity>.Read(stream, ref TargetField(ref value));
            Packer<bool>.Read(stream, ref IsCriticalField(ref value));
            Packer<int>.Read(stream, ref AttackIndexField(ref value));
            Packer<float>.Read(stream, ref AttackPowerField(ref value));
            Packer<float>.Read(stream, ref AccuracyField(ref value));
            Packer<float>.Read(stream, ref FlinchValueField(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool WriteDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution oldValue, global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value) {
            // Flag bit first, kept by position so it can be cleared when all eight comparisons
            // report no change.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // `|=` evaluates both sides, so all eight WriteFunc calls write their part even after
            // an earlier field has differed.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.ExecutionId, value.ExecutionId);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.ForceAttack, value.ForceAttack);
            changed |= DeltaPacker<global::Server.HeroIdentity>.WriteFunc(stream, oldValue.Target, value.Target);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsCritical, value.IsCritical);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.AttackIndex, value.AttackIndex);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.AttackPower, value.AttackPower);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Accuracy, value.Accuracy);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.FlinchValue, value.FlinchValue);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the flag bit set, the signal for ReadDelta to read the eight fields.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ReadDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution oldValue, ref global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution value) {
            // A set bit means eight delta-encoded fields follow in WriteDelta's order. Each is
            // decoded against oldValue's field and stored through its accessor.
            if (stream.ReadBit()) {
                DeltaPacker<int>.ReadFunc(stream, oldValue.ExecutionId, ref ExecutionIdField(ref value));
                DeltaPacker<bool>.ReadFunc(stream, oldValue.ForceAttack, ref ForceAttackField(ref value));
                DeltaPacker<global::Server.HeroIdentity>.ReadFunc(stream, oldValue.Target, ref TargetField(ref value));
                DeltaPacker<bool>.ReadFunc(stream, oldValue.IsCritical, ref IsCriticalField(ref value));
                DeltaPacker<int>.ReadFunc(stream, oldValue.AttackIndex, ref AttackIndexField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.AttackPower, ref AttackPowerField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.Accuracy, ref AccuracyField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.FlinchValue, ref FlinchValueField(ref value));
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries RegisterPackers. The same delta delegates go to both delta registries, followed
        /// by PurrCopy.Override and PurrEquality.Override.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>.RegisterReader(DeltaPacker1);
            PurrCopy.Override<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>();
            PurrEquality.Override<global::Server.HeroCombatNetwork.PendingPlayerAutoAttackExecution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
