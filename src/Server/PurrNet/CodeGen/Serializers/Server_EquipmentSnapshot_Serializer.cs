using System.Runtime.CompilerServices;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Pooling;
using PurrNet.Utils;
using UnityEngine.Scripting;
using Server;

namespace Server.PurrNet.CodeGen.Serializers;

[GeneratedByIL]
[Preserve]
public static partial class Server_EquipmentSnapshot_Serializer
{
    /// <summary>
    /// Registers full and delta packers for EquipmentSnapshot, mirroring the inventory snapshot.
    /// </summary>
    [RegisterPackers(-1)]
    internal static void Register_Type_Generated_PurrNet()
    {
        Packer<Server.EquipmentSnapshot>.RegisterWriter(Write);
        // The shared delta writer keeps native and managed delta output the same.
        DeltaWriteFunc<Server.EquipmentSnapshot> __deltaWriteFn = WriteDelta;
        DeltaPacker<Server.EquipmentSnapshot>.RegisterWriter(__deltaWriteFn);
        NativeDeltaPacker<Server.EquipmentSnapshot>.RegisterWriter(__deltaWriteFn);
        Packer<Server.EquipmentSnapshot>.RegisterReader(Read);
        DeltaReadFunc<Server.EquipmentSnapshot> __deltaReadFn = ReadDelta;
        DeltaPacker<Server.EquipmentSnapshot>.RegisterReader(__deltaReadFn);
        NativeDeltaPacker<Server.EquipmentSnapshot>.RegisterReader(__deltaReadFn);
        // Copy and equality are both overridden for the equipment snapshot.
        global::PurrNet.Packing.PurrCopy.Override<Server.EquipmentSnapshot>();
        global::PurrNet.Packing.PurrEquality.Override<Server.EquipmentSnapshot>();
    }
}
