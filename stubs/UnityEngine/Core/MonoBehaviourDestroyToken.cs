// Stand-in for UnityEngine.MonoBehaviour.destroyCancellationToken: a token cancelled once the behaviour's
// GameObject is destroyed (the same watch as UniTask's GetCancellationTokenOnDestroy).
using System.Threading;

namespace UnityEngine
{
    public partial class MonoBehaviour
    {
        public CancellationToken destroyCancellationToken =>
            Cysharp.Threading.Tasks.DestroyWatch.TokenFor(gameObject);
    }
}
