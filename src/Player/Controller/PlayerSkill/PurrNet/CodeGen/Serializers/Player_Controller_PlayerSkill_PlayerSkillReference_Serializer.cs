using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Player.Controller.PlayerSkill;
using UnityEngine;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Player.Controller.PlayerSkill.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Player_Controller_PlayerSkill_PlayerSkillReference_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers live in the other part of this partial class; writer and reader
            // must stay in the same field order.
            Packer<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(Write);
            DeltaWriteFunc<global::Player.Controller.PlayerSkill.PlayerSkillReference> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(DeltaPacker0);
            // The managed and native delta packers share one writer so both paths emit identical
            // bits.
            NativeDeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterWriter(DeltaPacker0);
            Packer<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(Read);
            DeltaReadFunc<global::Player.Controller.PlayerSkill.PlayerSkillReference> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Player.Controller.PlayerSkill.PlayerSkillReference>.RegisterReader(DeltaPacker1);
            // Equality is overridden so the delta writer can detect an unchanged skill reference
            // and skip it.
            PurrEquality.Override<global::Player.Controller.PlayerSkill.PlayerSkillReference>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
