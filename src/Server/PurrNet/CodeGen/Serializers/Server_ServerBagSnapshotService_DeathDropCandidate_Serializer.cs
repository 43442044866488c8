using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Server;
using UnityEngine;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Server.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Preserve keeps this class from being stripped by Unity's managed code stripping, since
    // nothing calls the registration method directly and it is found only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_ServerBagSnapshotService_DeathDropCandidate_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Write, WriteDelta, Read and ReadDelta live in the other part of this partial class;
            // all four must be registered so full and delta packets use the same field order on
            // both ends.
            Packer<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.ServerBagSnapshotService.DeathDropCandidate> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(DeltaPacker0);
            // The same delta writer goes to both the managed and the native delta packer, so the
            // two paths produce identical bits for one value.
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(Read);
            DeltaReadFunc<global::Server.ServerBagSnapshotService.DeathDropCandidate> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.ServerBagSnapshotService.DeathDropCandidate>.RegisterReader(DeltaPacker1);
            // Equality for this type is overridden so delta comparisons use the generated
            // field-by-field check.
            PurrEquality.Override<global::Server.ServerBagSnapshotService.DeathDropCandidate>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
