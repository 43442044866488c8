using System;
using Game.Locations;
using UnityEngine;

/// <summary>
/// Top-down orthographic camera that follows the hero for the minimap at one of five zoom levels,
/// and places world positions on the baked world map of the current location through that
/// location's terrain. The hero link is static, so it can be set before any minimap camera exists;
/// the last enabled camera is Instance.
/// </summary>
[RequireComponent(typeof(Camera))]
public class MinimapCamera : MonoBehaviour
{
    /// <summary>
    /// Zoom levels run from 0, the widest view, to this value, the closest.
    /// </summary>
    public const int MaxZoomLevel = 4;

    [SerializeField] private float height = 100f;
    [Tooltip("Orthographic half-height for each zoom level, from 0 (widest) to 4 (closest)")]
    [SerializeField] private float[] zoomSizes = { 80f, 60f, 40f, 25f, 15f };
    [SerializeField] private int defaultZoomLevel = 2;

    private static Transform _target;
    private Camera _camera;
    private Terrain _terrain;
    private int _zoomLevel;

    public static MinimapCamera Instance { get; private set; }

    /// <summary>
    /// The linked hero's transform, or null while no hero is linked.
    /// </summary>
    public static Transform Target => _target;

    /// <summary>
    /// Raised after SetTerrainBackground, so open maps can switch to the new location.
    /// </summary>
    public event Action OnTerrainBackgroundChanged;

    public LocationsType CurrentLocation { get; private set; } = LocationsType.None;

    /// <summary>
    /// Clamped to 0..MaxZoomLevel; a higher level shows a smaller area.
    /// </summary>
    public int ZoomLevel
    {
        get => _zoomLevel;
        set
        {
            _zoomLevel = Mathf.Clamp(value, 0, MaxZoomLevel);
            ApplyZoom();
        }
    }

    /// <summary>
    /// Passing null detaches the camera, which then stays where it is until a hero is linked.
    /// </summary>
    public static void SetHeroLink(GameObject hero)
    {
        _target = hero != null ? hero.transform : null;
        Instance?.FollowTarget();
    }

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _zoomLevel = Mathf.Clamp(defaultZoomLevel, 0, MaxZoomLevel);
        ApplyZoom();
    }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    private void LateUpdate()
    {
        FollowTarget();
    }

    /// <summary>
    /// Records the location and the terrain its world map was baked from.
    /// </summary>
    public void SetTerrainBackground(LocationsType location, Terrain terrain)
    {
        CurrentLocation = location;
        _terrain = terrain;
        OnTerrainBackgroundChanged?.Invoke();
    }

    /// <summary>
    /// The world map UV of a world position. uvBounds is where the baked terrain lies within the
    /// map texture, so a point at the terrain's far corner lands on uvBounds.max. False with no
    /// terrain, with empty bounds, or when the position is off the terrain.
    /// </summary>
    public bool TryGetWorldMapUv(Vector3 worldPosition, Rect uvBounds, out Vector2 uv)
    {
        uv = default;
        if (!TryGetTerrainArea(uvBounds, out Vector3 origin, out Vector3 size))
            return false;

        float terrainU = (worldPosition.x - origin.x) / size.x;
        float terrainV = (worldPosition.z - origin.z) / size.z;
        if (terrainU < 0f || terrainU > 1f || terrainV < 0f || terrainV > 1f)
            return false;

        uv = new Vector2(uvBounds.x + terrainU * uvBounds.width, uvBounds.y + terrainV * uvBounds.height);
        return true;
    }

    public bool TryGetHeroWorldMapUv(Rect uvBounds, out Vector2 uv)
    {
        uv = default;
        return _target != null && TryGetWorldMapUv(_target.position, uvBounds, out uv);
    }

    /// <summary>
    /// A world direction on the X/Z plane expressed in world map UV units; zero when there is no
    /// terrain or the bounds are empty.
    /// </summary>
    public Vector2 GetWorldMapDirection(Vector3 worldDirection, Rect uvBounds)
    {
        if (!TryGetTerrainArea(uvBounds, out _, out Vector3 size))
            return Vector2.zero;

        return new Vector2(worldDirection.x / size.x * uvBounds.width, worldDirection.z / size.z * uvBounds.height);
    }

    private bool TryGetTerrainArea(Rect uvBounds, out Vector3 origin, out Vector3 size)
    {
        origin = default;
        size = default;
        if (_terrain == null || _terrain.terrainData == null || uvBounds.width <= 0f || uvBounds.height <= 0f)
            return false;

        origin = _terrain.GetPosition();
        size = _terrain.terrainData.size;
        return size.x > 0f && size.z > 0f;
    }

    private void FollowTarget()
    {
        if (_target == null)
            return;

        // Looks straight down with north up, so the map never turns with the hero.
        transform.position = _target.position + Vector3.up * height;
        transform.rotation = Quaternion.Euler(90f, 0f, 0f);
    }

    private void ApplyZoom()
    {
        if (_camera == null || zoomSizes == null || zoomSizes.Length == 0)
            return;

        _camera.orthographic = true;
        _camera.orthographicSize = zoomSizes[Mathf.Min(_zoomLevel, zoomSizes.Length - 1)];
    }
}
