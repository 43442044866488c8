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
    public static class System_Collections_Generic_List_1_UnityEngine_Vector3__Serializer {
        /// <summary>
        /// Makes lists of Vector3 packable, for example point lists sent over the network.
        /// </summary>
        [RegisterPackers(-1)]
        internal static void Register() {
            // Only List<Vector3> is covered here. Arrays or other element types each need their
            // own registration.
            PackCollections.RegisterList<UnityEngine.Vector3>();
        }
    }
}
