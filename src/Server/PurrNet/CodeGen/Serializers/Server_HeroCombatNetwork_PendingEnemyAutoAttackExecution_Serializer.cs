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
    public static partial class Server_HeroCombatNetwork_PendingEnemyAutoAttackExecution_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Registered the same way as the pending skill execution, so both pending kinds share
            // one wire shape pattern.
            Packer<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>.RegisterReader(DeltaPacker1);
            // The copy override means an unchanged value read from a delta is copied rather than
            // shared.
            PurrCopy.Override<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>();
            PurrEquality.Override<global::Server.HeroCombatNetwork.PendingEnemyAutoAttackExecution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
