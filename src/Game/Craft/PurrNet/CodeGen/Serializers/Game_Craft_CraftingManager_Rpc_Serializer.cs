/*
 * Passes CraftingManager.Rpc's runtime type handle to PurrNet's NetworkRegister.Hash from a
 * Register method tagged with RegisterPackers.
 */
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

namespace Game.Craft.PurrNet.CodeGen.Serializers {
    [GeneratedByIL]
    [UnityEngine.Scripting.PreserveAttribute]
    public static class Game_Craft_CraftingManager_Rpc_Serializer {
        [RegisterPackers(-1)]
        internal static void Register() {
            // The global:: prefix is required because inside Game.Craft.PurrNet a bare PurrNet
            // would resolve to that namespace.
            global::PurrNet.Packing.NetworkRegister.Hash(typeof(CraftingManager.Rpc).TypeHandle);
        }
    }
}
