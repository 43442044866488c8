/*
 * Packs EnemySupportSkillEntry objects by reaching ten private fields through UnsafeAccessor
 * methods, each of which returns a ref to one named field. Write and Read move the fields in full
 * after a null test on the stream. WriteDelta and ReadDelta send them against an older entry
 * behind a change bit. The accessors are the only way these methods touch the object, so a field
 * rename or type change must be matched in the Name string and return type, and all four methods
 * must keep the same field order. Register_Type_Generated_PurrNet installs the methods in the
 * packer registries.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;
using Game.Skill;

namespace PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class EnemySupportSkillEntry_Serializer {
        // The weaver reaches the private fields through accessors it adds to the type; without it they
        // are reached by name.
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_enabled")]
        private static extern ref bool EnabledField(global::EnemySupportSkillEntry value);

        /// <summary>
        /// Each Name string must match the private field exactly. A mismatch is reported as
        /// MissingFieldException at the first call, not at build time.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_skillDefinitionId")]
        private static extern ref string SkillDefinitionIdField(global::EnemySupportSkillEntry value);

        /// <summary>
        /// The entry is passed by value, which for a class instance still yields a ref into the
        /// live object, so Read's writes through these accessors land on value itself.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_cooldownSeconds")]
        private static extern ref float CooldownSecondsField(global::EnemySupportSkillEntry value);

        /// <summary>
        /// The return type has to equal the field's declared type, here float. A mismatch also
        /// fails only when the accessor is first called.
        /// </summary>
        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_chanceToUse")]
        private static extern ref float ChanceToUseField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_chanceToApplyOnCriticalHit")]
        private static extern ref float ChanceToApplyOnCriticalHitField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_replaceBasicAttack")]
        private static extern ref bool ReplaceBasicAttackField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_requireRecentAttacker")]
        private static extern ref bool RequireRecentAttackerField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_recentAttackerWindow")]
        private static extern ref float RecentAttackerWindowField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_skipIfSameEffectAlreadyActive")]
        private static extern ref bool SkipIfSameEffectAlreadyActiveField(global::EnemySupportSkillEntry value);

        [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_refreshWhenRemainingBelowNormalized")]
        private static extern ref float RefreshWhenRemainingBelowNormalizedField(global::EnemySupportSkillEntry value);

        /// <summary>
        /// Writes ten values for each entry that passes the null test: four bools, five floats and
        /// one string. Each is encoded by the Packer for its type and read back through the same
        /// accessors.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::EnemySupportSkillEntry value) {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value)) {
                Packer<bool>.Write(stream, EnabledField(value));
                Packer<string>.Write(stream, SkillDefinitionIdField(value));
                Packer<float>.Write(stream, CooldownSecondsField(value));
                Packer<float>.Write(stream, ChanceToUseField(value));
                Packer<float>.Write(stream, ChanceToApplyOnCriticalHitField(value));
                Packer<bool>.Write(stream, ReplaceBasicAttackField(value));
                Packer<bool>.Write(stream, RequireRecentAttackerField(value));
                Packer<float>.Write(stream, RecentAttackerWindowField(value));
                Packer<bool>.Write(stream, SkipIfSameEffectAlreadyActiveField(value));
                Packer<float>.Write(stream, RefreshWhenRemainingBelowNormalizedField(value));
            }
        }

        /// <summary>
        /// Each Packer&lt;T&gt;.Read writes straight into the private field through the returned
        /// ref, so no setter or temporary is involved. ReadIsNull takes value by ref and runs
        /// first, so the accessors act on whatever value refers to after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::EnemySupportSkillEntry value) {
            if (stream.ReadIsNull(ref value)) {
                Packer<bool>.Read(stream, ref EnabledField(value));
                Packer<string>.Read(stream, ref SkillDefinitionIdField(value));
                Packer<float>.Read(stream, ref CooldownSecondsField(value));
                Packer<float>.Read(stream, ref ChanceToUseField(value));
                Packer<float>.Read(stream, ref ChanceToApplyOnCriticalHitField(value));
                Packer<bool>.Read(stream, ref ReplaceBasicAttackField(value));
                Packer<bool>.Read(stream, ref RequireRecentAttackerField(value));
                Packer<float>.Read(stream, ref RecentAttackerWindowField(value));
                Packer<bool>.Read(stream, ref SkipIfSameEffectAlreadyActiveField(value));
                Packer<float>.Read(stream, ref RefreshWhenRemainingBelowNormalizedField(value));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::EnemySupportSkillEntry oldValue, global::EnemySupportSkillEntry value) {
            // The flag bit is reserved ahead of all field data, and its position lets it be
            // cleared once all ten comparisons are known.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // Every line uses `|=`, which evaluates its right side every time, so all ten
            // WriteFunc calls write their part. The reader expects each of them in this order.
            changed |= DeltaPacker<bool>.WriteFunc(stream, EnabledField(oldValue), EnabledField(value));
            changed |= DeltaPacker<string>.WriteFunc(stream, SkillDefinitionIdField(oldValue), SkillDefinitionIdField(value));
            changed |= DeltaPacker<float>.WriteFunc(stream, CooldownSecondsField(oldValue), CooldownSecondsField(value));
            changed |= DeltaPacker<float>.WriteFunc(stream, ChanceToUseField(oldValue), ChanceToUseField(value));
            changed |= DeltaPacker<float>.WriteFunc(stream, ChanceToApplyOnCriticalHitField(oldValue), ChanceToApplyOnCriticalHitField(value));
            changed |= DeltaPacker<bool>.WriteFunc(stream, ReplaceBasicAttackField(oldValue), ReplaceBasicAttackField(value));
            changed |= DeltaPacker<bool>.WriteFunc(stream, RequireRecentAttackerField(oldValue), RequireRecentAttackerField(value));
            changed |= DeltaPacker<float>.WriteFunc(stream, RecentAttackerWindowField(oldValue), RecentAttackerWindowField(value));
            changed |= DeltaPacker<bool>.WriteFunc(stream, SkipIfSameEffectAlreadyActiveField(oldValue), SkipIfSameEffectAlreadyActiveField(value));
            // The last comparison completes changed, and the flag is cleared below only if all ten
            // reported no change.
            changed |= DeltaPacker<float>.WriteFunc(stream, RefreshWhenRemainingBelowNormalizedField(oldValue), RefreshWhenRemainingBelowNormalizedField(value));
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::EnemySupportSkillEntry oldValue, ref global::EnemySupportSkillEntry value) {
            // The flag bit decides whether a null test and ten delta-encoded fields follow. Each
            // field is decoded with oldValue's field as its base and written into value through
            // the same accessor.
            if (stream.ReadBit()) {
                if (stream.ReadIsNull(ref value)) {
                    DeltaPacker<bool>.ReadFunc(stream, EnabledField(oldValue), ref EnabledField(value));
                    DeltaPacker<string>.ReadFunc(stream, SkillDefinitionIdField(oldValue), ref SkillDefinitionIdField(value));
                    DeltaPacker<float>.ReadFunc(stream, CooldownSecondsField(oldValue), ref CooldownSecondsField(value));
                    DeltaPacker<float>.ReadFunc(stream, ChanceToUseField(oldValue), ref ChanceToUseField(value));
                    DeltaPacker<float>.ReadFunc(stream, ChanceToApplyOnCriticalHitField(oldValue), ref ChanceToApplyOnCriticalHitField(value));
                    DeltaPacker<bool>.ReadFunc(stream, ReplaceBasicAttackField(oldValue), ref ReplaceBasicAttackField(value));
                    DeltaPacker<bool>.ReadFunc(stream, RequireRecentAttackerField(oldValue), ref RequireRecentAttackerField(value));
                    DeltaPacker<float>.ReadFunc(stream, RecentAttackerWindowField(oldValue), ref RecentAttackerWindowField(value));
                    DeltaPacker<bool>.ReadFunc(stream, SkipIfSameEffectAlreadyActiveField(oldValue), ref SkipIfSameEffectAlreadyActiveField(value));
                    DeltaPacker<float>.ReadFunc(stream, RefreshWhenRemainingBelowNormalizedField(oldValue), ref RefreshWhenRemainingBelowNormalizedField(value));
                }
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries the RegisterPackers attribute. One delegate per direction is shared by the
        /// DeltaPacker and NativeDeltaPacker registries, and PurrEquality.Override is applied after
        /// the packers.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Full and delta formats must match on both ends.
            Packer<global::EnemySupportSkillEntry>.RegisterWriter(Write);
            DeltaWriteFunc<global::EnemySupportSkillEntry> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::EnemySupportSkillEntry>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::EnemySupportSkillEntry>.RegisterWriter(DeltaPacker0);
            Packer<global::EnemySupportSkillEntry>.RegisterReader(Read);
            DeltaReadFunc<global::EnemySupportSkillEntry> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::EnemySupportSkillEntry>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::EnemySupportSkillEntry>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::EnemySupportSkillEntry>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
