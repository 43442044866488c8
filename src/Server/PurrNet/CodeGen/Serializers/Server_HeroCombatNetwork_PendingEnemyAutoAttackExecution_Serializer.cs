/*
 * Packs PendingEnemyAutoAttackExecution values with nine fields, from ExecutionId to Sound, among
 * them an EnemyIdentity target, a GameObject and an SFXPlayerDamage, each handed to the Packer or
 * DeltaPacker for its type. Writers read the fields directly, while readers store into them
 * through UnsafeAccessor methods that each return a ref to one named field. Write and Read carry
 * every field with no null step. WriteDelta and ReadDelta prefix a change bit and encode each
 * field against an older value. Register_Type_Generated_PurrNet installs the four methods and also
 * applies PurrCopy and PurrEquality overrides for the type.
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
    public static partial class Server_HeroCombatNetwork_PendingEnemyAutoAttackExecution_Serializer {
        // The fields are readonly: the readers reach them by name, as the weaver's IL stores into them.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "ExecutionId")]
        private static extern ref int ExecutionIdField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        /// <summary>
        /// For a value type the accessor must take value by ref; that is what makes the returned
        /// ref point into the caller's storage instead of a copy.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Target")]
        private static extern ref global::Server.EnemyIdentity TargetField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        /// <summary>
        /// Each Name must match the field exactly, and the return type must equal its declared
        /// type. Either mismatch raises an exception at the first call rather than at build time.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "IsCritical")]
        private static extern ref bool IsCriticalField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackIndex")]
        private static extern ref int AttackIndexField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackPower")]
        private static extern ref float AttackPowerField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Accuracy")]
        private static extern ref float AccuracyField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "FlinchValue")]
        private static extern ref float FlinchValueField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        /// <summary>
        /// The GameObject and SFXPlayerDamage fields are packed by Packer&lt;GameObject&gt; and
        /// Packer&lt;SFXPlayerDamage&gt;; this class adds no handling of its own for them.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackFx")]
        private static extern ref global::UnityEngine.GameObject AttackFxField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Sound")]
        private static extern ref global::Sound.SFXPlayerDamage SoundField(ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value);

        /// <summary>
        /// Writes nine values per call with no presence flag or null test, so Read has to consume
        /// exactly this sequence.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Write(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value) {
            // The fields in declaration order; the readers keep that order.
            Packer<int>.Write(stream, value.ExecutionId);
            // Target goes through Packer<EnemyIdentity>, so that type's registered writer decides
            // how much it takes.
            Packer<global::Server.EnemyIdentity>.Write(stream, value.Target);
            Packer<bool>.Write(stream, value.IsCritical);
            Packer<int>.Write(stream, value.AttackIndex);
            Packer<float>.Write(stream, value.AttackPower);
            Packer<float>.Write(stream, value.Accuracy);
            Packer<float>.Write(stream, value.FlinchValue);
            Packer<global::UnityEngine.GameObject>.Write(stream, value.AttackFx);
            Packer<global::Sound.SFXPlayerDamage>.Write(stream, value.Sound);
        }

        /// <summary>
        /// Same nine steps in the same order as Write. Skipping or swapping one would shift every
        /// field after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Read(BitPacker stream, ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value) {
            Packer<int>.Read(stream, ref ExecutionIdField(ref value));
            Packer<global::Server.EnemyIdentity>.Read(stream, ref TargetField(ref value));
            Packer<bool>.Read(stream, ref IsCriticalField(ref value));
            Packer<int>.Read(stream, ref AttackIndexField(ref value));
            Packer<float>.Read(stream, ref AttackPowerField(ref value));
            Packer<float>.Read(stream, ref AccuracyField(ref value));
            Packer<float>.Read(stream, ref FlinchValueField(ref value));
            Packer<global::UnityEngine.GameObject>.Read(stream, ref AttackFxField(ref value));
            Packer<global::Sound.SFXPlayerDamage>.Read(stream, ref SoundField(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool WriteDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution oldValue, global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value) {
            // The flag bit is reserved before any field data and kept by position so it can be
            // cleared when nothing differs.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // `|=` evaluates both sides, so all nine WriteFunc calls write their part even after
            // an earlier field has changed.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.ExecutionId, value.ExecutionId);
            changed |= DeltaPacker<global::Server.EnemyIdentity>.WriteFunc(stream, oldValue.Target, value.Target);
            changed |= DeltaPacker<bool>.WriteFunc(stream, oldValue.IsCritical, value.IsCritical);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.AttackIndex, value.AttackIndex);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.AttackPower, value.AttackPower);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Accuracy, value.Accuracy);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.FlinchValue, value.FlinchValue);
            // The GameObject and SFXPlayerDamage comparisons feed the same changed flag as the
            // numeric fields.
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.AttackFx, value.AttackFx);
            changed |= DeltaPacker<global::Sound.SFXPlayerDamage>.WriteFunc(stream, oldValue.Sound, value.Sound);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the flag bit set, so ReadDelta goes on to read all nine fields.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ReadDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution oldValue, ref global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution value) {
            // A set bit means nine delta-encoded fields follow in WriteDelta's order. Each is
            // decoded against oldValue's field and stored through its accessor.
            if (stream.ReadBit()) {
                DeltaPacker<int>.ReadFunc(stream, oldValue.ExecutionId, ref ExecutionIdField(ref value));
                DeltaPacker<global::Server.EnemyIdentity>.ReadFunc(stream, oldValue.Target, ref TargetField(ref value));
                DeltaPacker<bool>.ReadFunc(stream, oldValue.IsCritical, ref IsCriticalField(ref value));
                DeltaPacker<int>.ReadFunc(stream, oldValue.AttackIndex, ref AttackIndexField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.AttackPower, ref AttackPowerField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.Accuracy, ref AccuracyField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.FlinchValue, ref FlinchValueField(ref value));
                DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.AttackFx, ref AttackFxField(ref value));
                DeltaPacker<global::Sound.SFXPlayerDamage>.ReadFunc(stream, oldValue.Sound, ref SoundField(ref value));
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries RegisterPackers. Besides the four packers, it applies PurrCopy.Override and
        /// PurrEquality.Override for this type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(DeltaPacker1);
            PurrCopy.Override<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>();
            PurrEquality.Override<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
