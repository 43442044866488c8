/*
 * Packs MobDamageContribution values: Damage as a long, FirstDamageAt and LastDamageAt as floats,
 * and PartyIdAtFirstDamage as a uint. Write and Read have no null step, so each call moves all
 * four fields. WriteDelta and ReadDelta place a change bit first and encode each field against an
 * older value. Register_Type_Generated_PurrNet installs the four methods and an equality override
 * in the packer registries.
 */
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

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Server_Party_MobDamageContribution_Serializer {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Server.Party.MobDamageContribution value) {
            // The fields in declaration order; the readers keep that order.
            Packer<long>.Write(stream, value.Damage);
            Packer<float>.Write(stream, value.FirstDamageAt);
            Packer<float>.Write(stream, value.LastDamageAt);
            Packer<uint>.Write(stream, value.PartyIdAtFirstDamage);
        }

        /// <summary>
        /// Overwrites all four fields of the caller's value through ref, in Write's order, so
        /// nothing from its previous contents survives a full read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Server.Party.MobDamageContribution value) {
            Packer<long>.Read(stream, ref value.Damage);
            Packer<float>.Read(stream, ref value.FirstDamageAt);
            Packer<float>.Read(stream, ref value.LastDamageAt);
            Packer<uint>.Read(stream, ref value.PartyIdAtFirstDamage);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Server.Party.MobDamageContribution oldValue, global::Server.Party.MobDamageContribution value) {
            // With no null handling, field data starts right after this flag bit. Its position is
            // kept so the bit can be cleared later.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // The `|=` never short-circuits, so all four WriteFunc calls run even after Damage has
            // changed, which keeps the stream in step with ReadDelta.
            changed |= DeltaPacker<long>.WriteFunc(stream, oldValue.Damage, value.Damage);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.FirstDamageAt, value.FirstDamageAt);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.LastDamageAt, value.LastDamageAt);
            changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.PartyIdAtFirstDamage, value.PartyIdAtFirstDamage);
            // Nothing changed: only the cleared bit stays.
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            // True leaves the flag bit set, which is the case ReadDelta's ReadBit tests for.
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Server.Party.MobDamageContribution oldValue, ref global::Server.Party.MobDamageContribution value) {
            // A set bit means four delta-encoded fields follow, each decoded with the matching
            // field of oldValue as its base.
            if (stream.ReadBit()) {
                DeltaPacker<long>.ReadFunc(stream, oldValue.Damage, ref value.Damage);
                DeltaPacker<float>.ReadFunc(stream, oldValue.FirstDamageAt, ref value.FirstDamageAt);
                DeltaPacker<float>.ReadFunc(stream, oldValue.LastDamageAt, ref value.LastDamageAt);
                DeltaPacker<uint>.ReadFunc(stream, oldValue.PartyIdAtFirstDamage, ref value.PartyIdAtFirstDamage);
            } else {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        /// <summary>
        /// Carries RegisterPackers. The same WriteDelta and ReadDelta delegates are given to both
        /// delta registries.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers must read fields in the order they are written.
            Packer<global::Server.Party.MobDamageContribution>.RegisterWriter(Write);
            DeltaWriteFunc<global::Server.Party.MobDamageContribution> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Server.Party.MobDamageContribution>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Server.Party.MobDamageContribution>.RegisterWriter(DeltaPacker0);
            Packer<global::Server.Party.MobDamageContribution>.RegisterReader(Read);
            DeltaReadFunc<global::Server.Party.MobDamageContribution> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Server.Party.MobDamageContribution>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Server.Party.MobDamageContribution>.RegisterReader(DeltaPacker1);
            PurrEquality.Override<global::Server.Party.MobDamageContribution>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
