/*
 * Serializes ActionBarProgress for PurrNet: two lists, pages and skillDelay, then activePageIndex
 * and revision. The full pair frames them with a null marker. The delta pair puts a change flag
 * first, handles nulls through HandleNullScenarios, writes four deltas against an older copy, and
 * rewinds to a cleared flag when none changed. Pages rely on the List<ActionBarPage> and
 * ActionBarPage registrations in this codebase.
 */
using System.Runtime.CompilerServices;
using PurrNet.Packing;
using UnityEngine.Scripting;

namespace SaveData.DataStorage.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class SaveData_DataStorage_ActionBarProgress_Serializer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker stream, ActionBarProgress value)
        {
            // The fields follow the null marker in declaration order; the readers keep that order.
            if (stream.WriteIsNull(value))
            {
                // Each list is passed whole to its Packer<List<T>>, which handles its count and
                // items.
                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.ActionBarPage>>.Write(stream, value.pages);
                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.SkillDelay>>.Write(stream, value.skillDelay);
                Packer<int>.Write(stream, value.activePageIndex);
                // revision is a uint, so it goes through Packer<uint>, not Packer<int>.
                Packer<uint>.Write(stream, value.revision);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker stream, ref ActionBarProgress value)
        {
            // Fields are read in Write's order into the object ReadIsNull leaves in value.
            if (stream.ReadIsNull(ref value))
            {
                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.ActionBarPage>>.Read(stream, ref value.pages);
                Packer<global::System.Collections.Generic.List<global::SaveData.DataStorage.SkillDelay>>.Read(stream, ref value.skillDelay);
                Packer<int>.Read(stream, ref value.activePageIndex);
                Packer<uint>.Read(stream, ref value.revision);
            }
        }

        /// <summary>
        /// Returns whether a change was written; a false return means the progress cost one cleared
        /// bit. The receiver must hold the same oldValue when it reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool WriteDelta(BitPacker stream, ActionBarProgress oldValue, ActionBarProgress value)
        {
            int changedBitPos = stream.AdvanceOneBitAndSet();
            bool changed = default;
            // A null on either side is written whole and counts as a change.
            if (!stream.HandleNullScenarios(oldValue, value, ref changed))
                return true;
            // |= always runs the call, so all four deltas are written even after the lists report
            // a change.
            changed |= DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.ActionBarPage>>.WriteFunc(stream, oldValue.pages, value.pages);
            changed |= DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.SkillDelay>>.WriteFunc(stream, oldValue.skillDelay, value.skillDelay);
            changed |= DeltaPacker<int>.WriteFunc(stream, oldValue.activePageIndex, value.activePageIndex);
            // Worked case: if only revision goes from 7 to 8, this call alone returns true and the
            // flag is kept.
            changed |= DeltaPacker<uint>.WriteFunc(stream, oldValue.revision, value.revision);
            // Nothing changed: only the cleared bit stays.
            if (!changed)
            {
                stream.ResetFlagAtAndMovePosition(changedBitPos);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReadDelta(BitPacker stream, ActionBarProgress oldValue, ref ActionBarProgress value)
        {
            // The reserved flag is read first; if it is set, the marker and four deltas follow.
            if (stream.ReadBit())
            {
                if (stream.ReadIsNull(ref value))
                {
                    // Both lists are rebuilt from the old lists plus their deltas, so the old copy
                    // must equal what the writer compared against.
                    DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.ActionBarPage>>.ReadFunc(stream, oldValue.pages, ref value.pages);
                    DeltaPacker<global::System.Collections.Generic.List<global::SaveData.DataStorage.SkillDelay>>.ReadFunc(stream, oldValue.skillDelay, ref value.skillDelay);
                    DeltaPacker<int>.ReadFunc(stream, oldValue.activePageIndex, ref value.activePageIndex);
                    DeltaPacker<uint>.ReadFunc(stream, oldValue.revision, ref value.revision);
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
            // Registers the four methods and PurrEquality.Override for ActionBarProgress; the
            // delta writer and the delta reader each go to both DeltaPacker and NativeDeltaPacker.
            Packer<ActionBarProgress>.RegisterWriter(Write);
            DeltaWriteFunc<ActionBarProgress> delegate_2_type = WriteDelta;
            DeltaPacker<ActionBarProgress>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<ActionBarProgress>.RegisterWriter(delegate_2_type);
            Packer<ActionBarProgress>.RegisterReader(Read);
            DeltaReadFunc<ActionBarProgress> delegate_4_type = ReadDelta;
            DeltaPacker<ActionBarProgress>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<ActionBarProgress>.RegisterReader(delegate_4_type);
            PurrEquality.Override<ActionBarProgress>();
        }
    }
}
