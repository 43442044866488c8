using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Player.Controller;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Player.Controller.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Player_Controller_SkillCategory_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Full and delta packers for SkillCategory are registered together so any packet kind
            // can carry it.
            Packer<global::Player.Controller.SkillCategory>.RegisterWriter(Write);
            DeltaWriteFunc<global::Player.Controller.SkillCategory> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Player.Controller.SkillCategory>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Player.Controller.SkillCategory>.RegisterWriter(DeltaPacker0);
            Packer<global::Player.Controller.SkillCategory>.RegisterReader(Read);
            DeltaReadFunc<global::Player.Controller.SkillCategory> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Player.Controller.SkillCategory>.RegisterReader(DeltaPacker1);
            // Unlike most types here, no equality override is registered for SkillCategory.
            NativeDeltaPacker<global::Player.Controller.SkillCategory>.RegisterReader(DeltaPacker1);
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
