/*
 * Packs the SkillCategory enum as its underlying int: in full through Write and Read, and as a
 * delta through WriteDelta and ReadDelta, which put a change bit before an int delta against the
 * previous value. There is no null step because an enum is a value type.
 * Register_Type_Generated_PurrNet installs the four methods in the packer registries.
 */
using System.Runtime.CompilerServices;
using PurrNet.Utils;
using Player.Controller;
using PurrNet.Packing;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Player.Controller.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Player_Controller_SkillCategory_Serializer {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, global::Player.Controller.SkillCategory value) {
            // The enum goes as its underlying integer.
            Packer<int>.Write(stream, (int)value);
        }

        /// <summary>
        /// raw starts at 0 and is cast back with no range check. An int 7 read from the stream
        /// becomes (SkillCategory)7 whether or not a member has that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref global::Player.Controller.SkillCategory value) {
            int raw = default;
            Packer<int>.Read(stream, ref raw);
            value = (global::Player.Controller.SkillCategory)raw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, global::Player.Controller.SkillCategory oldValue, global::Player.Controller.SkillCategory value) {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            // With a single value there is no `|=` chain; changed is just what DeltaPacker<int>
            // reports for the two ints.
            bool changed = DeltaPacker<int>.WriteFunc(stream, (int)oldValue, (int)value);
            if (!changed) {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, global::Player.Controller.SkillCategory oldValue, ref global::Player.Controller.SkillCategory value) {
            // When the bit is set, an int delta is read with (int)oldValue as its base and the
            // result is cast to the enum. When the bit is clear, no data is read for this value.
            if (stream.ReadBit()) {
                int raw = default;
                DeltaPacker<int>.ReadFunc(stream, (int)oldValue, ref raw);
                value = (global::Player.Controller.SkillCategory)raw;
            } else {
                value = Packer.Copy(ref oldValue);
            }
        }

        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // Same delegates go to both delta registries, and no equality override is registered
            // for this enum.
            Packer<global::Player.Controller.SkillCategory>.RegisterWriter(Write);
            DeltaWriteFunc<global::Player.Controller.SkillCategory> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Player.Controller.SkillCategory>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Player.Controller.SkillCategory>.RegisterWriter(DeltaPacker0);
            Packer<global::Player.Controller.SkillCategory>.RegisterReader(Read);
            DeltaReadFunc<global::Player.Controller.SkillCategory> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Player.Controller.SkillCategory>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Player.Controller.SkillCategory>.RegisterReader(DeltaPacker1);
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
