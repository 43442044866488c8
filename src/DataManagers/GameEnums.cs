/*
 * Scene identifiers with fixed numeric values, nested inside a MonoBehaviour.
 */
using UnityEngine;

namespace DataManagers
{
    public class GameEnums : MonoBehaviour
    {
        public enum Scene
        {
            SplashScene = 0,
            LobbyScene = 1,
            CreateScene = 2,
            GameScene = 3,
        }
    }
}
