using System.Runtime.CompilerServices;
using PurrNet.Utils;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class EnemyController_NavMeshRouteStatus_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Full and delta packers for NavMeshRouteStatus are registered so it can be sent in
            // either packet kind.
            Packer<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(Write);
            DeltaWriteFunc<global::EnemyController.NavMeshRouteStatus> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(DeltaPacker0);
            Packer<global::EnemyController.NavMeshRouteStatus>.RegisterReader(Read);
            DeltaReadFunc<global::EnemyController.NavMeshRouteStatus> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterReader(DeltaPacker1);
            // No equality override is registered for this type, unlike most of its neighbours.
            NativeDeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterReader(DeltaPacker1);
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
