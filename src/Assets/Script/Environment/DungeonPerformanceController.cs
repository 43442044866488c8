/*
 * Sorts the child renderers into square cells on the XZ plane once at Awake, and turns on GPU
 * instancing for their shared materials along the way. After SetTarget supplies a transform,
 * Update checks again at most once per refreshInterval of unscaled time. RefreshPresentation then
 * enables only the renderers in cells within a square radius of the target's cell, and also hides
 * those whose own or parent name matches the god-ray or big-fog filters. A renderer's cell is
 * fixed when it is indexed, so a renderer that moves later keeps its first cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.Environment
{
    public sealed class DungeonPerformanceController : MonoBehaviour
    {
        /// <summary>
        /// Edge length of a cell in world units; ToCell uses it both to build the index and to
        /// locate the target, so both sides rely on the same value.
        /// </summary>
        [SerializeField, Min(10f)] private float sectionSize = 35f;
        /// <summary>
        /// Turned into a cell radius by ceiling division: with the defaults, 90 / 35 = 2.57 rounds
        /// up to 3, which keeps a 7×7 block of cells around the target.
        /// </summary>
        [SerializeField, Min(10f)] private float presentationDistance = 90f;
        [SerializeField, Min(0.05f)] private float refreshInterval = 0.25f;
        [SerializeField] private bool disableGodRays = true;
        [SerializeField] private bool disableLargeFog = true;

        /// <summary>
        /// Maps each cell coordinate (x from world X, y from world Z) to the renderers whose bounds
        /// centre fell in it at Awake.
        /// </summary>
        private readonly Dictionary<Vector2Int, List<Renderer>> _sections = new();
        private Renderer[] _renderers;
        private Transform _target;
        private float _nextRefreshAt;
        private Vector2Int _lastSection;
        /// <summary>
        /// Stays false until the first refresh, and SetTarget clears it, so a stale _lastSection
        /// can't make the new target's first refresh look like a repeat.
        /// </summary>
        private bool _hasLastSection;

        public void SetTarget(Transform target)
        {
            _target = target;
            _hasLastSection = false;
            // Forced so that visibility is applied at once, even when the new target stands in the
            // same cell as the old one.
            RefreshPresentation(true);
        }

        private void Awake()
        {
            BuildPresentationIndex();
        }

        private void Update()
        {
            // Does nothing until a target is set; it uses unscaled time so throttling keeps
            // working when Time.timeScale is zero.
            if (_target == null || Time.unscaledTime < _nextRefreshAt)
            {
                return;
            }

            _nextRefreshAt = Time.unscaledTime + refreshInterval;
            RefreshPresentation(false);
        }

        private void BuildPresentationIndex()
        {
            // The true argument includes inactive children; renderers created after Awake are
            // never indexed or toggled.
            _renderers = GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < _renderers.Length; i++)
            {
                var itemRenderer = _renderers[i];
                // Particle renderers are left out of the index, so this component never changes
                // their enabled state.
                if (itemRenderer == null || itemRenderer is ParticleSystemRenderer)
                {
                    continue;
                }

                EnableMaterialInstancing(itemRenderer);
                // The cell comes from the bounds centre: a centre at x = 70, z = -1 with size 35
                // gives cell (2, -1), because ToCell floors.
                var section = ToCell(itemRenderer.bounds.center);
                if (!_sections.TryGetValue(section, out var sectionRenderers))
                {
                    sectionRenderers = new List<Renderer>(16);
                    _sections.Add(section, sectionRenderers);
                }

                sectionRenderers.Add(itemRenderer);
            }
        }

        private void RefreshPresentation(bool force)
        {
            if (_target == null) return;

            var targetSection = ToCell(_target.position);
            // An unforced refresh only does work when the target has crossed into a different
            // cell.
            if (!force && _hasLastSection && targetSection == _lastSection)
            {
                return;
            }

            _lastSection = targetSection;
            _hasLastSection = true;

            var sectionRadius = Mathf.CeilToInt(presentationDistance / sectionSize);
            foreach (var section in _sections)
            {
                var distanceX = Mathf.Abs(section.Key.x - targetSection.x);
                var distanceZ = Mathf.Abs(section.Key.y - targetSection.y);
                // Chebyshev distance: with the target in cell (0,0) and radius 3, cell (3,-2) has
                // distance 3 and is enabled, while cell (4,0) is disabled.
                var shouldEnableSection = Mathf.Max(distanceX, distanceZ) <= sectionRadius;

                for (var i = 0; i < section.Value.Count; i++)
                {
                    var itemRenderer = section.Value[i];
                    // Renderers destroyed after indexing stay in the list, and Unity's null check
                    // skips them.
                    if (itemRenderer == null)
                    {
                        continue;
                    }

                    // Renderers out of range are always disabled; in-range renderers still have to
                    // pass the name filters.
                    itemRenderer.enabled = shouldEnableSection && IsAllowedPresentation(itemRenderer);
                }
            }
        }

        private bool IsAllowedPresentation(Renderer renderer)
        {
            // The matches are case-insensitive substring checks on the renderer and its direct
            // parent only, so "Big_GodRay_01" matches but a grandparent's name is never looked at.
            var objectName = renderer.name.ToLowerInvariant();
            var parentName = renderer.transform.parent != null
                ? renderer.transform.parent.name.ToLowerInvariant()
                : string.Empty;

            if (disableGodRays && objectName.Contains("godray"))
            {
                return false;
            }

            if (disableGodRays && parentName.Contains("godray"))
            {
                return false;
            }

            // Returns true when the fog filter is off; otherwise neither name may contain
            // "fog_big".
            return !disableLargeFog || (!objectName.Contains("fog_big") && !parentName.Contains("fog_big"));
        }

        private static void EnableMaterialInstancing(Renderer renderer)
        {
            // Works on sharedMaterials, so the flag is set on the material assets themselves and
            // affects every renderer that uses them.
            var materials = renderer.sharedMaterials;
            for (var i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                // Skips empty material slots and shaders the current device can't run.
                if (material != null && material.shader != null && material.shader.isSupported)
                {
                    material.enableInstancing = true;
                }
            }
        }

        /// <summary>
        /// Flooring sends negative coordinates to negative cells: x = -0.1 gives cell -1, not 0.
        /// </summary>
        private Vector2Int ToCell(Vector3 position)
        {
            return new Vector2Int(
                Mathf.FloorToInt(position.x / sectionSize),
                Mathf.FloorToInt(position.z / sectionSize));
        }
    }
}
