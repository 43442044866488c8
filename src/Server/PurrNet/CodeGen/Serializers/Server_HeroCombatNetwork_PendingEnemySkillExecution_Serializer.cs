/*
 * Packs PendingEnemySkillExecution values with six fields: SkillId, an EnemyIdentity Target,
 * AttackPower, Accuracy, FlinchValue and an SFXPlayerDamage Sound. Writers read the fields
 * directly, while readers store into them through UnsafeAccessor methods that return a ref to each
 * named field. Write and Read carry every field with no null step. WriteDelta and ReadDelta prefix
 * a change bit and encode each field against an older value. Register_Type_Generated_PurrNet
 * installs the four methods and applies PurrCopy and PurrEquality overrides for the type.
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
    public static partial class Server_HeroCombatNetwork_PendingEnemySkillExecution_Serializer {
        // The fields are readonly: the readers reach them by name, as the weaver's IL stores into them.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "SkillId")]
        private static extern ref int SkillIdField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        /// <summary>
        /// For a value type the accessor must take value by ref, so the returned ref points into
        /// the caller's storage rather than into a copy.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Target")]
        private static extern ref global::Server.EnemyIdentity TargetField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        /// <summary>
        /// The Name must match the field exactly and the return type must equal the field's type. A
        /// mismatch surfaces as an exception on first use, not at build time.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "AttackPower")]
        private static extern ref float AttackPowerField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Accuracy")]
        private static extern ref float AccuracyField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "FlinchValue")]
        private static extern ref float FlinchValueField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "Sound")]
        private static extern ref global::Sound.SFXPlayerDamage SoundField(ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value);

        /// <summary>
        /// Writes six values per call with no presence flag or null test, so Read must consume the
        /// same six in the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Write(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemySkillExecution value) {
            // The fields in declaration order; the readers keep that order.
            Packer<int>.Write(stream, value.SkillId);
            Packer<global::Server.EnemyIdentity>.Write(stream, value.Target);
            Packer<float>.Write(stream, value.AttackPower);
            Packer<float>.Write(stream, value.Accuracy);
            Packer<float>.Write(stream, value.FlinchValue);
            // Sound is packed by Packer<SFXPlayerDamage>, which alone decides its encoding.
            Packer<global::Sound.SFXPlayerDamage>.Write(stream, value.Sound);
        }

        /// <summary>
        /// Mirrors Write step for step. Each packer writes into the field through the ref its
        /// accessor returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Read(BitPacker stream, ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value) {
            Packer<int>.Read(stream, ref SkillIdField(ref value));
            Packer<global::Server.EnemyIdentity>.Read(stream, ref TargetField(ref value));
            Packer<float>.Read(stream, ref AttackPowerField(ref value));
            Packer<float>.Read(stream, ref AccuracyField(ref value));
            Packer<float>.Read(stream, ref FlinchValueField(ref value));
            Packer<global::Sound.SFXPlayerDamage>.Read(stream, ref SoundField(ref value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool WriteDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemySkillExecution oldValue, global::Server.HeroCombatNetwork.PendingEnemySkillExecution value) {
            // Keeps the flag bit's position so it can be cleared if none of the six fields
            // differs.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // `|=` always evaluates its right side, so all six WriteFunc calls write their part
            // whatever earlier fields reported.
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.SkillId, value.SkillId);
            changed |= DeltaPacker<global::Server.EnemyIdentity>.WriteFunc(stream, oldValue.Target, value.Target);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.AttackPower, value.AttackPower);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.Accuracy, value.Accuracy);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.FlinchValue, value.FlinchValue);
            changed |= DeltaPacker<global::Sound.SFXPlayerDamage>.WriteFunc(stream, oldValue.Sound, value.Sound);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ReadDelta(BitPacker stream, global::Server.HeroCombatNetwork.PendingEnemySkillExecution oldValue, ref global::Server.HeroCombatNetwork.PendingEnemySkillExecution value) {
            // A set bit means six delta-encoded fields follow in WriteDelta's order. Each is
            // decoded with oldValue's field as its base and stored through its accessor.
            if (stream.ReadBit()) {
                DeltaPacker<int>.ReadFunc(stream, oldValue.SkillId, ref SkillIdField(ref value));
                DeltaPacker<global::Server.EnemyIdentity>.ReadFunc(stream, oldValue.Target, ref TargetField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.AttackPower, ref AttackPowerField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.Accuracy, ref AccuracyField(ref value));
                DeltaPacker<float>.ReadFunc(stream, oldValue.FlinchValue, ref FlinchValueField(ref value));
                DeltaPacker<global::Sound.SFXPlayerDamage>.ReadFunc(stream, oldValue.Sound, ref SoundField(ref value));
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries RegisterPackers. The four packers are registered first, then PurrCopy.Override
        /// and PurrEquality.Override for this type.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.HeroCombatNetwork.PendingEnemySkillExecution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.HeroCombatNetwork.PendingEnemySkillExecution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(DeltaPacker1);
            PurrCopy.Override<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>();
            PurrEquality.Override<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
