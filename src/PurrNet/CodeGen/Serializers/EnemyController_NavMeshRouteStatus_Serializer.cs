/*
 * Converts EnemyController.NavMeshRouteStatus to and from its int value for network packing. Write
 * and Read send the whole int. WriteDelta and ReadDelta send a change bit and, when the int
 * differs, a delta from the previous status. The methods are internal and reach the packer
 * registries through Register_Type_Generated_PurrNet.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class EnemyController_NavMeshRouteStatus_Serializer {
        /// <summary>
        /// The wire value is the enum's number, so renumbering NavMeshRouteStatus members changes
        /// what the other side decodes if it was built with the old numbering.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Write(BitPacker stream, global::EnemyController.NavMeshRouteStatus value) {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Read(BitPacker stream, ref global::EnemyController.NavMeshRouteStatus value) {
            // There is no check against defined members: any int read, such as -1, becomes a
            // NavMeshRouteStatus with that number.
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (global::EnemyController.NavMeshRouteStatus)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool WriteDelta(BitPacker stream, global::EnemyController.NavMeshRouteStatus oldValue, global::EnemyController.NavMeshRouteStatus value) {
            // The flag bit comes first, and its position is kept so it can be cleared when the int
            // is unchanged.
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void ReadDelta(BitPacker stream, global::EnemyController.NavMeshRouteStatus oldValue, ref global::EnemyController.NavMeshRouteStatus value) {
            // Same shape as WriteDelta: the flag bit decides whether an int delta follows. raw
            // comes from DeltaPacker<int> with (int)oldValue as the base and is then cast.
            if (stream.ReadBit()) {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (global::EnemyController.NavMeshRouteStatus)raw;
            } else {
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Writer and reader delegates are registered for full, delta and native delta packing;
            // no equality override is applied for this enum.
            Packer<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(Write);
            DeltaWriteFunc<global::EnemyController.NavMeshRouteStatus> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterWriter(DeltaPacker0);
            Packer<global::EnemyController.NavMeshRouteStatus>.RegisterReader(Read);
            DeltaReadFunc<global::EnemyController.NavMeshRouteStatus> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::EnemyController.NavMeshRouteStatus>.RegisterReader(DeltaPacker1);
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
