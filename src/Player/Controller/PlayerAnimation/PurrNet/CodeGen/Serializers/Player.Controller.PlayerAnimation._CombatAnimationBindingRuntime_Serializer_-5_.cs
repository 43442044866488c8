/*
 * Serializes AnimationAttack objects for PurrNet, whole or as a delta against an older copy. Write
 * and Read frame seven fields, from the clip to multipleDamage, with a null marker. WriteDelta
 * sets a change flag, hands null cases to HandleNullScenarios, writes seven field deltas and
 * rewinds to a cleared flag when none changed, and ReadDelta follows that flag.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Player.Controller.PlayerAnimation.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Player_Controller_PlayerAnimation_AnimationAttack_Serializer
    {
        /// <summary>
        /// Once the marker allows, the seven fields go out in declaration order through their
        /// Packer&lt;T&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, AnimationAttack value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                Packer<global::UnityEngine.AnimationClip>.Write(stream, value.animation);
                Packer<float>.Write(stream, value.flichValue);
                Packer<global::UnityEngine.GameObject>.Write(stream, value.attackFX);
                // The SFXPlayerDamage serializer packs soundFX as an int.
                Packer<global::Sound.SFXPlayerDamage>.Write(stream, value.soundFX);
                Packer<float>.Write(stream, value.attackTimer);
                Packer<float>.Write(stream, value.impactNormalizedTime);
                // This is the last field in all four methods, so a new field must take the same
                // slot in each.
                Packer<float>.Write(stream, value.multipleDamage);
            }
        }

        /// <summary>
        /// Reads the marker and, when an object follows, assigns the seven fields by ref into it in
        /// Write's order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref AnimationAttack value)
        {
            if (stream.ReadIsNull(ref value))
            {
                Packer<global::UnityEngine.AnimationClip>.Read(stream, ref value.animation);
                Packer<float>.Read(stream, ref value.flichValue);
                Packer<global::UnityEngine.GameObject>.Read(stream, ref value.attackFX);
                Packer<global::Sound.SFXPlayerDamage>.Read(stream, ref value.soundFX);
                Packer<float>.Read(stream, ref value.attackTimer);
                Packer<float>.Read(stream, ref value.impactNormalizedTime);
                Packer<float>.Read(stream, ref value.multipleDamage);
            }
        }

        /// <summary>
        /// Returns true when a change flag stays set, and false when the value cost one cleared
        /// bit. All deltas are relative to oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, AnimationAttack oldValue, AnimationAttack value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // |= runs every WriteFunc, so all seven deltas go out even after one reports a change.
            changed |= DeltaPacker<global::UnityEngine.AnimationClip>.WriteFunc(stream, oldValue.animation, value.animation);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.flichValue, value.flichValue);
            changed |= DeltaPacker<global::UnityEngine.GameObject>.WriteFunc(stream, oldValue.attackFX, value.attackFX);
            changed |= DeltaPacker<global::Sound.SFXPlayerDamage>.WriteFunc(stream, oldValue.soundFX, value.soundFX);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.attackTimer, value.attackTimer);
            // Worked case: if only impactNormalizedTime moves from 0.4 to 0.5, this call alone
            // returns true, changed ends true and the flag stays.
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.impactNormalizedTime, value.impactNormalizedTime);
            changed |= DeltaPacker<float>.WriteFunc(stream, oldValue.multipleDamage, value.multipleDamage);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                // Clears the flag at the saved position and gives back everything written after
                // it.
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the flag, then either the marker and seven field deltas decoded against oldValue,
        /// or keeps a copy of oldValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, AnimationAttack oldValue, ref AnimationAttack value)
        {
            if (stream.ReadBit())
            {
                // Pairs with the writer's null handling; the deltas follow only on true.
                if (stream.ReadIsNull(ref value))
                {
                    DeltaPacker<global::UnityEngine.AnimationClip>.ReadFunc(stream, oldValue.animation, ref value.animation);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.flichValue, ref value.flichValue);
                    DeltaPacker<global::UnityEngine.GameObject>.ReadFunc(stream, oldValue.attackFX, ref value.attackFX);
                    DeltaPacker<global::Sound.SFXPlayerDamage>.ReadFunc(stream, oldValue.soundFX, ref value.soundFX);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.attackTimer, ref value.attackTimer);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.impactNormalizedTime, ref value.impactNormalizedTime);
                    DeltaPacker<float>.ReadFunc(stream, oldValue.multipleDamage, ref value.multipleDamage);
                }
            }
            else
            {
                // Unchanged: a copy of the old value, sharing nothing with it.
                value = Packer.Copy(ref oldValue);
            }
        }

        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Binds the full pair to Packer<AnimationAttack> and the delta pair to DeltaPacker and
            // NativeDeltaPacker, then registers the type with PurrEquality.Override.
            Packer<AnimationAttack>.RegisterWriter(Write);
            DeltaWriteFunc<AnimationAttack> delegate_2_type = WriteDelta;
            DeltaPacker<AnimationAttack>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<AnimationAttack>.RegisterWriter(delegate_2_type);
            Packer<AnimationAttack>.RegisterReader(Read);
            DeltaReadFunc<AnimationAttack> delegate_4_type = ReadDelta;
            DeltaPacker<AnimationAttack>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<AnimationAttack>.RegisterReader(delegate_4_type);
            PurrEquality.Override<AnimationAttack>();
        }
    }
}
