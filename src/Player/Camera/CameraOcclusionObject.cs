using System.Collections.Generic;
using UnityEngine;

namespace Player.Camera
{
    /// <summary>
    /// Marks a building that WowCamera hides while it stands between the hero and the camera. Its
    /// colliders and renderers are the ones in its own hierarchy, not those under a nested
    /// occlusion object; Hide turns its renderers off and Show turns back on only those that were
    /// on.
    /// </summary>
    public class CameraOcclusionObject : MonoBehaviour
    {
        [Tooltip("Коллайдер для проверки камеры; если не задан, берётся первый коллайдер объекта")]
        [SerializeField] private Collider occlusionCollider;

        private readonly HashSet<Collider> _ownColliders = new HashSet<Collider>();
        private readonly List<Renderer> _hiddenRenderers = new List<Renderer>();
        private Renderer[] _renderers;
        private bool _isHidden;
        private bool _initialized;

        /// <summary>
        /// The collider WowCamera tests the camera and hero positions against.
        /// </summary>
        public Collider CachedCollider
        {
            get
            {
                Initialize();
                return occlusionCollider;
            }
        }

        public bool UsesOcclusionCollider(Collider col)
        {
            Initialize();
            return col != null && _ownColliders.Contains(col);
        }

        public void Hide()
        {
            Initialize();
            if (_isHidden)
                return;

            _isHidden = true;
            _hiddenRenderers.Clear();
            foreach (Renderer objectRenderer in _renderers)
            {
                if (objectRenderer == null || !objectRenderer.enabled)
                    continue;

                objectRenderer.enabled = false;
                _hiddenRenderers.Add(objectRenderer);
            }
        }

        public void Show()
        {
            if (!_isHidden)
                return;

            _isHidden = false;
            foreach (Renderer objectRenderer in _hiddenRenderers)
            {
                if (objectRenderer != null)
                    objectRenderer.enabled = true;
            }

            _hiddenRenderers.Clear();
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            _initialized = true;
            foreach (Collider col in GetComponentsInChildren<Collider>(true))
            {
                // A collider under a nested occlusion object belongs to that object.
                if (col.GetComponentInParent<CameraOcclusionObject>(true) != this)
                    continue;

                _ownColliders.Add(col);
                if (occlusionCollider == null)
                    occlusionCollider = col;
            }

            if (occlusionCollider != null)
                _ownColliders.Add(occlusionCollider);

            List<Renderer> renderers = new List<Renderer>();
            foreach (Renderer objectRenderer in GetComponentsInChildren<Renderer>(true))
            {
                if (objectRenderer.GetComponentInParent<CameraOcclusionObject>(true) == this)
                    renderers.Add(objectRenderer);
            }

            _renderers = renderers.ToArray();
        }
    }
}
