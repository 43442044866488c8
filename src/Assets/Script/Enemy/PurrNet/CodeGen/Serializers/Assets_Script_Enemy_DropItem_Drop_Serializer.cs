using System.Runtime.CompilerServices;
using PurrNet.Utils;
using PurrNet.Packing;
using PurrNet.CodeGen;
using UnityEngine.Scripting;
using PurrNet.Pooling;

namespace Assets.Script.Enemy.PurrNet.CodeGen.Serializers {
    #pragma warning disable CS0472
    #pragma warning disable CS0652

    // Kept from stripping; the registration is reached only through its attribute.
    [UnityEngine.Scripting.Preserve]
    [GeneratedByIL]
    #pragma warning disable CS0169
    #pragma warning disable CS0414
    public static partial class Assets_Script_Enemy_DropItem_Drop_Serializer {
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            // The four packers live in the other part of this partial class and must agree on
            // field order.
            Packer<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(Write);
            DeltaWriteFunc<global::Assets.Script.Enemy.DropItem.Drop> DeltaPacker0 = WriteDelta;
            DeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(DeltaPacker0);
            NativeDeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterWriter(DeltaPacker0);
            Packer<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(Read);
            DeltaReadFunc<global::Assets.Script.Enemy.DropItem.Drop> DeltaPacker1 = ReadDelta;
            DeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(DeltaPacker1);
            NativeDeltaPacker<global::Assets.Script.Enemy.DropItem.Drop>.RegisterReader(DeltaPacker1);
            // Equality is overridden so unchanged drops are skipped by the delta writer.
            PurrEquality.Override<global::Assets.Script.Enemy.DropItem.Drop>();
        }
    }

    #pragma warning restore CS0414
    #pragma warning restore CS0169
    #pragma warning restore CS0652
    #pragma warning restore CS0472
}
