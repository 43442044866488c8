/*
 * Keeps an unparented object over the player's x and z while preserving its own height. Start
 * waits for the player and stores it as the target. A parented object instead stays at its
 * parent's origin with no local rotation.
 */
using Cysharp.Threading.Tasks;
using Game;
using UnityEngine;

namespace Prefabs.Misc
{
    public class FollowTarget : MonoBehaviour
    {
        private GameObject _target;

        private async void Start()
        {
            // Parented objects never look up a target. LateUpdate snaps them to the parent
            // instead.
            if (transform.parent != null) return;
            try
            {
                // Polls until GameManager and its Player exist. Destroying this object cancels the
                // wait, and the empty catch absorbs the cancellation.
                await UniTask.WaitUntil(() =>
                    GameManager.I != null && GameManager.I.Player != null, cancellationToken: this.GetCancellationTokenOnDestroy());
                _target = GameManager.I.Player.gameObject;
            }
            catch (System.OperationCanceledException)
            {
            }
        }

        private void LateUpdate()
        {
            if (transform.parent != null)
            {
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                return;
            }

            if (_target == null) return;
            // Only x and z follow the target; y keeps this object's current height.
            transform.position = new Vector3(_target.transform.position.x, transform.position.y, _target.transform.position.z);
        }
    }
}
