#pragma warning disable 0612, 1591, 0618
using System;
using PurrNet.Modules;
using PurrNet.Packing;
using PurrNet.Utils;
using PurrNet.Authentication;
using PurrNet.Pooling;
using PurrNet.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Scene = UnityEngine.SceneManagement.Scene;
using UnityScene = UnityEngine.SceneManagement.Scene;

namespace PurrNet.CodeGen.Serializers {
    [GeneratedByIL]
    [UnityEngine.Scripting.PreserveAttribute]
    public static partial class TOD_Rays_BlendModeType_Serializer {
        /// <summary>
        /// Registers the packers for this enum. The class is partial, so the Write, WriteDelta,
        /// Read and ReadDelta methods bound here are defined in the other part of the class.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register_Type_Generated_PurrNet() {
            Packer<global::TOD_Rays.BlendModeType>.RegisterWriter(Write);
            // One delegate instance is shared by both delta packers, so the plain and native delta
            // paths write this enum the same way.
            DeltaWriteFunc<global::TOD_Rays.BlendModeType> deltaWrite0 = WriteDelta;
            DeltaPacker<global::TOD_Rays.BlendModeType>.RegisterWriter(deltaWrite0);
            NativeDeltaPacker<global::TOD_Rays.BlendModeType>.RegisterWriter(deltaWrite0);
            Packer<global::TOD_Rays.BlendModeType>.RegisterReader(Read);
            // Readers mirror the writers registered above. A writer without a matching reader
            // leaves the type unable to be read on the receiving side.
            DeltaReadFunc<global::TOD_Rays.BlendModeType> deltaRead0 = ReadDelta;
            DeltaPacker<global::TOD_Rays.BlendModeType>.RegisterReader(deltaRead0);
            NativeDeltaPacker<global::TOD_Rays.BlendModeType>.RegisterReader(deltaRead0);
        }
    }
}
