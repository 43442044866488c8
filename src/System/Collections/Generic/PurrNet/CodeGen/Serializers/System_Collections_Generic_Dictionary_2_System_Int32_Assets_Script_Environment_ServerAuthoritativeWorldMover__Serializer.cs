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

namespace System.Collections.Generic.PurrNet.CodeGen.Serializers {
    [GeneratedByIL]
    [UnityEngine.Scripting.PreserveAttribute]
    public static class System_Collections_Generic_Dictionary_2_System_Int32_Assets_Script_Environment_ServerAuthoritativeWorldMover__Serializer {
        /// <summary>
        /// Runs during packer registration so that a dictionary from int keys to world movers can
        /// be packed as a message field.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            // Both the key type and the value type need a packer of their own for this dictionary
            // packer to work.
            PackCollections.RegisterDictionary<int, Assets.Script.Environment.ServerAuthoritativeWorldMover>();
        }
    }
}
