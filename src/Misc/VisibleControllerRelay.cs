/*
 * Sits on the source renderer and forwards Unity's became-visible and became-invisible callbacks
 * to the nearest VisibleController among its parents. On Awake it registers its renderer as that
 * controller's source.
 */
using UnityEngine;

namespace Misc
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Renderer))]
    public sealed class VisibleControllerRelay : MonoBehaviour
    {
        private VisibleController _controller;
        private Renderer _sourceRenderer;

        private void Awake()
        {
            _controller = GetComponentInParent<VisibleController>();
            _sourceRenderer = GetComponent<Renderer>();

            if (_controller != null)
            {
                _controller.RegisterVisibilitySource(_sourceRenderer);
            }
        }

        /// <summary>
        /// Looks the controller up again when Awake found none. The null-conditional call skips
        /// forwarding if there is still no controller.
        /// </summary>
        private void OnBecameVisible()
        {
            if (_controller == null)
            {
                _controller = GetComponentInParent<VisibleController>();
            }

            _controller?.NotifySourceBecameVisible();
        }

        private void OnBecameInvisible()
        {
            if (_controller == null)
            {
                _controller = GetComponentInParent<VisibleController>();
            }

            _controller?.NotifySourceBecameInvisible();
        }
    }
}
