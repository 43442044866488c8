using PurrNet.Packing;
using UnityEngine.Scripting;

namespace Game.Skill.Enum.PurrNet.CodeGen.Serializers
{
    [GeneratedByIL]
    [Preserve]
    public static partial class Game_Skill_Enum_SupportActionType_Serializer
    {
        // Register
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet()
        {
            // One delta delegate per direction keeps the managed and native encodings of this enum
            // the same.
            Packer<SupportActionType>.RegisterWriter(Write);
            DeltaWriteFunc<SupportActionType> delegate_2_type = WriteDelta;
            DeltaPacker<SupportActionType>.RegisterWriter(delegate_2_type);
            NativeDeltaPacker<SupportActionType>.RegisterWriter(delegate_2_type);
            Packer<SupportActionType>.RegisterReader(Read);
            DeltaReadFunc<SupportActionType> delegate_4_type = ReadDelta;
            DeltaPacker<SupportActionType>.RegisterReader(delegate_4_type);
            NativeDeltaPacker<SupportActionType>.RegisterReader(delegate_4_type);
        }
    }
}
