using PurrNet.Packing;
using UnityEngine.Scripting;

namespace SaveData.DataStorage.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class SaveData_DataStorage_ActionBarProgress_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // Registers the progress type for full and delta sync and overrides equality so
            // unchanged progress can be skipped.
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
