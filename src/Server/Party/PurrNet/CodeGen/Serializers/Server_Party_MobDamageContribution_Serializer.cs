using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Server.Party;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Server.Party.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_Party_MobDamageContribution_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers live in the other part of this partial class and must read fields
            // in the order they are written.
            Packer<global::Server.Party.MobDamageContribution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.Party.MobDamageContribution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.Party.MobDamageContribution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.Party.MobDamageContribution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.Party.MobDamageContribution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.Party.MobDamageContribution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.Party.MobDamageContribution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.Party.MobDamageContribution>.RegisterReader(DeltaPacker1);
            // Equality is overridden so unchanged contributions cost only a single cleared flag
            // bit in delta packets.
            PurrEquality.Override<global::Server.Party.MobDamageContribution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
