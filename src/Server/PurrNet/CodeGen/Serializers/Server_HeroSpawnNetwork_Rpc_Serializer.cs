/*
 * Hashes HeroSpawnNetwork.Rpc's runtime type handle through PurrNet's NetworkRegister.Hash, from
 * Register tagged with RegisterPackers. PreserveAttribute keeps Unity's code stripping from
 * removing the class and method.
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

namespace Server.PurrNet.CodeGen.Serializers {
    [GeneratedByIL]
    [UnityEngine.Scripting.PreserveAttribute]
    public static class Server_HeroSpawnNetwork_Rpc_Serializer {
        [RegisterPackers(-1)]
        internal static void Register() {
            NetworkRegister.Hash(typeof(HeroSpawnNetwork.Rpc).TypeHandle);
        }
    }
}
