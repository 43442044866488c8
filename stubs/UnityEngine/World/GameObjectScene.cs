// Stand-in for UnityEngine.GameObject.scene: the scene an object belongs to (see SceneManager),
// added to Core's GameObject as a partial part.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        // The handle of the scene this object was made in; 0 until SceneManager assigns it.
        [System.NonSerialized] internal int m_SceneHandle;

        public Scene scene => new Scene(SceneManager.SceneHandleOf(this));
    }
}
