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

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class EnemySupportSkillEntry_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers live in the other part of this partial class; full and delta
            // formats must match on both ends.
            Packer<global::EnemySupportSkillEntry>.RegisterWriter(Write);
            DeltaWriteFunc<global::EnemySupportSkillEntry> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::EnemySupportSkillEntry>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::EnemySupportSkillEntry>.RegisterWriter(DeltaPacker0);
            Packer<global::EnemySupportSkillEntry>.RegisterReader(Read);
            DeltaReadFunc<global::EnemySupportSkillEntry> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::EnemySupportSkillEntry>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::EnemySupportSkillEntry>.RegisterReader(DeltaPacker1);
            // Equality is overridden so unchanged entries cost only a cleared flag bit in deltas.
            PurrEquality.Override<global::EnemySupportSkillEntry>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
