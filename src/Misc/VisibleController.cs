/*
 * On a pure client, meaning the network manager is a client and not a server, this component turns
 * an object's animators, legacy animations, particles, lights, renderers, name view,
 * look-at-camera and, optionally, its enemy behaviours on or off. It follows whether one source
 * renderer is in view. Start, and each Update until it succeeds, try to initialize, which caches
 * the child components once and applies a first state from the main camera's frustum. After that,
 * changes arrive through the two Notify methods, normally called by a relay placed on the source
 * renderer.
 */
using Game;
using Game.Misc.NameView;
using PurrNet;
using UnityEngine;

namespace Misc
{
    [DisallowMultipleComponent]
    public sealed class VisibleController : MonoBehaviour
    {
        /// <summary>
        /// The renderer whose visibility drives everything else. It is left out of the toggled
        /// renderers so it stays enabled.
        /// </summary>
        [SerializeField] private Renderer visibilitySourceRenderer;
        /// <summary>
        /// When set, the enemy controller and animation manager on this object are cached and
        /// toggled as well.
        /// </summary>
        [SerializeField] private bool disableEnemyBehaviours = true;

        /// <summary>
        /// Set once initialization succeeds, which stops the Update retries.
        /// </summary>
        private bool _clientRuntimeInitialized;
        /// <summary>
        /// False until the first ApplyVisibility call, so the initial state is applied even when it
        /// matches the default StateVisible of false.
        /// </summary>
        private bool _hasAppliedVisibilityState;
        private Animator[] _animators;
        private Animation[] _legacyAnimations;
        private ParticleSystem[] _particleSystems;
        private Light[] _lights;
        private Renderer[] _managedRenderers;
        private EnemyController _enemyController;
        private AnimationManagerEnemy _enemyAnimationManager;
        private CharacterNameView _nameView;
        private LookAtCamera _lookAtCamera;

        public bool StateVisible { get; private set; }

        /// <summary>
        /// Reset and OnValidate fill in a default source while in the editor.
        /// </summary>
        private void Reset()
        {
            TryAssignDefaultVisibilitySource();
        }

        private void Awake()
        {
        }

        private void Start()
        {
            TryInitializeForPureClient();
        }

        /// <summary>
        /// Retries every frame until the network manager reports a pure client.
        /// </summary>
        private void Update()
        {
            if (_clientRuntimeInitialized)
            {
                return;
            }

            TryInitializeForPureClient();
        }

        private void OnValidate()
        {
            TryAssignDefaultVisibilitySource();
        }

        /// <summary>
        /// Collects components from all children, inactive ones included. Renderers exclude the
        /// source and any renderer carrying a MinimapSignSetup.
        /// </summary>
        private void CacheComponents()
        {
            TryAssignDefaultVisibilitySource();

            var root = transform;
            _animators = root.GetComponentsInChildren<Animator>(true);
            _legacyAnimations = root.GetComponentsInChildren<Animation>(true);
            _particleSystems = root.GetComponentsInChildren<ParticleSystem>(true);
            _lights = root.GetComponentsInChildren<Light>(true);
            _nameView = root.GetComponentInChildren<CharacterNameView>(true);
            _lookAtCamera = root.GetComponentInChildren<LookAtCamera>(true);

            if (disableEnemyBehaviours)
            {
                _enemyController = root.GetComponent<EnemyController>();
                _enemyAnimationManager = root.GetComponent<AnimationManagerEnemy>();
            }

            var rendererList = root.GetComponentsInChildren<Renderer>(true);
            var trackedRenderers = new System.Collections.Generic.List<Renderer>(rendererList.Length);

            foreach (var renderer in rendererList)
            {
                // Skipping the source keeps it enabled, so it can still report when it comes into
                // view.
                if (renderer == null || renderer == visibilitySourceRenderer)
                {
                    continue;
                }

                if (renderer.GetComponent<MinimapSignSetup>() != null)
                {
                    continue;
                }

                trackedRenderers.Add(renderer);
            }

            _managedRenderers = trackedRenderers.ToArray();
            foreach (var animator in _animators)
            {
                if (animator == null)
                {
                    continue;
                }

                // With CullUpdateTransforms, offscreen animators skip transform updates even while
                // enabled.
                animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }
        }

        private bool IsSourceVisible()
        {
            return visibilitySourceRenderer != null && visibilitySourceRenderer.isVisible;
        }

        /// <summary>
        /// Returns false without a source. With no active main camera it falls back to
        /// renderer.isVisible. Otherwise it tests the source's bounds against the camera's frustum
        /// planes.
        /// </summary>
        private bool GetInitialVisibilityState()
        {
            if (visibilitySourceRenderer == null)
            {
                return false;
            }

            var mainCamera = Camera.main;
            if (mainCamera == null || !mainCamera.isActiveAndEnabled)
            {
                return IsSourceVisible();
            }

            var frustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
            return GeometryUtility.TestPlanesAABB(frustumPlanes, visibilitySourceRenderer.bounds);
        }

        /// <summary>
        /// A null argument is ignored, so the current source is never cleared.
        /// </summary>
        public void RegisterVisibilitySource(Renderer sourceRenderer)
        {
            if (sourceRenderer == null)
            {
                return;
            }

            visibilitySourceRenderer = sourceRenderer;
        }

        /// <summary>
        /// Both Notify methods initialize first and do nothing when not running as a pure client.
        /// </summary>
        public void NotifySourceBecameVisible()
        {
            if (!TryInitializeForPureClient())
            {
                return;
            }

            ApplyVisibility(true);
        }

        public void NotifySourceBecameInvisible()
        {
            if (!TryInitializeForPureClient())
            {
                return;
            }

            ApplyVisibility(false);
        }

        /// <summary>
        /// Components are cached before the first state is applied, and the flag is set last.
        /// </summary>
        private bool TryInitializeForPureClient()
        {
            if (_clientRuntimeInitialized)
            {
                return true;
            }

            if (!IsPureClientRuntime())
            {
                return false;
            }

            CacheComponents();
            var initialVisibility = GetInitialVisibilityState();
            ApplyVisibility(initialVisibility);
            _clientRuntimeInitialized = true;
            return true;
        }

        /// <summary>
        /// Returns early when the same state has already been applied, so repeated notifications
        /// cost nothing.
        /// </summary>
        private void ApplyVisibility(bool visible)
        {
            if (_hasAppliedVisibilityState && StateVisible == visible)
            {
                return;
            }

            SetAnimatorsState(visible);
            SetLegacyAnimationsState(visible);
            SetParticleSystemsState(visible);
            SetLightsState(visible);
            SetRenderersState(visible);
            SetEnemyBehavioursState(visible);

            if (_nameView != null)
            {
                _nameView.gameObject.SetActive(visible);
            }

            if (_lookAtCamera != null)
            {
                _lookAtCamera.enabled = visible;
            }

            StateVisible = visible;
            _hasAppliedVisibilityState = true;
        }

        private void SetAnimatorsState(bool visible)
        {
            if (_animators == null)
            {
                return;
            }

            foreach (var animator in _animators)
            {
                if (animator == null)
                {
                    continue;
                }

                animator.enabled = visible;
            }
        }

        private void SetLegacyAnimationsState(bool visible)
        {
            if (_legacyAnimations == null)
            {
                return;
            }

            foreach (var legacyAnimation in _legacyAnimations)
            {
                if (legacyAnimation == null)
                {
                    continue;
                }

                legacyAnimation.enabled = visible;
            }
        }

        /// <summary>
        /// Hiding pauses playing systems and keeps their time. Showing resumes only paused systems,
        /// so stopped ones stay stopped. The true argument includes child systems.
        /// </summary>
        private void SetParticleSystemsState(bool visible)
        {
            if (_particleSystems == null)
            {
                return;
            }

            foreach (var particleSystem in _particleSystems)
            {
                if (particleSystem == null)
                {
                    continue;
                }

                if (visible)
                {
                    if (particleSystem.isPaused)
                    {
                        particleSystem.Play(true);
                    }

                    continue;
                }

                if (particleSystem.isPlaying)
                {
                    particleSystem.Pause(true);
                }
            }
        }

        private void SetRenderersState(bool visible)
        {
            if (_managedRenderers == null)
            {
                return;
            }

            foreach (var renderer in _managedRenderers)
            {
                if (renderer == null)
                {
                    continue;
                }

                // Repeats the minimap exclusion applied when the renderers were cached.
                if (renderer.GetComponent<MinimapSignSetup>() != null)
                {
                    continue;
                }

                renderer.enabled = visible;
            }
        }

        private void SetLightsState(bool visible)
        {
            if (_lights == null)
            {
                return;
            }

            foreach (var light in _lights)
            {
                if (light == null)
                {
                    continue;
                }

                light.enabled = visible;
            }
        }

        private void SetEnemyBehavioursState(bool visible)
        {
            if (!disableEnemyBehaviours)
            {
                return;
            }

            if (_enemyController != null)
            {
                _enemyController.enabled = visible;
            }

            if (_enemyAnimationManager != null)
            {
                _enemyAnimationManager.enabled = visible;
            }
        }

        private static bool IsPureClientRuntime()
        {
            return NetworkManager.main != null && NetworkManager.main.isClient && !NetworkManager.main.isServer;
        }

        /// <summary>
        /// Picks the first renderer found among this object's children, inactive ones included,
        /// that is not on this object's own transform. An assigned source is kept.
        /// </summary>
        private void TryAssignDefaultVisibilitySource()
        {
            if (visibilitySourceRenderer != null)
            {
                return;
            }

            var renderers = GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                if (renderer == null || renderer.transform == transform)
                {
                    continue;
                }

                visibilitySourceRenderer = renderer;
                return;
            }
        }
    }
}
