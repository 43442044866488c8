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

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_HeroCombatNetwork_PendingEnemySkillExecution_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers live in the other part of this partial class; both ends must agree
            // on field order.
            Packer<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.HeroCombatNetwork.PendingEnemySkillExecution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.HeroCombatNetwork.PendingEnemySkillExecution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>.RegisterReader(DeltaPacker1);
            // A copy override is registered as well as equality, so unchanged delta values are
            // copied with the generated copier.
            PurrCopy.Override<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>();
            PurrEquality.Override<global::Server.HeroCombatNetwork.PendingEnemySkillExecution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
