/*
 * Builds four box walls, invisible or shown with a debug material, along the edges of a terrain's
 * rectangle. GenerateBoundaries replaces the child group holding earlier walls, works out inset
 * edge lines from the terrain's position and size, and calls CreateWall once per side. The class
 * is marked ExecuteAlways, and it picks Destroy or DestroyImmediate depending on whether the game
 * is playing.
 */
using PurrNet;
using UnityEngine;

[ExecuteAlways]
public class TerrainBoundaryBuilder : MonoBehaviour
{
    [Tooltip("Ссылка на террайн, по краям которого будут установлены стены.")]
    public Terrain terrain;
    [Tooltip("Материал для отладки (оставьте пустым для невидимых коллайдеров).")]
    public Material debugMaterial;
    [Tooltip("Толщина стены (вдоль края террайна).")]
    public float wallThickness = 1f;
    [Tooltip("Высота стены.")]
    public float wallHeight = 100f;
    [Tooltip("Насколько внутрь террайна заходят стены.")]
    public float inset = 1f;

    private const string WALL_PARENT_NAME = "TerrainBoundaryWalls";

    public void GenerateBoundaries()
    {
        if (terrain == null)
        {
            Debug.LogWarning("Terrain не назначен.");
            return;
        }

        // Removes the previous wall set so repeated calls do not stack duplicates. Destroy is
        // deferred in play mode, so the old parent briefly exists alongside the new one.
        Transform oldParent = transform.Find(WALL_PARENT_NAME);
        if (oldParent != null)
        {
            if (Application.isPlaying)
                Destroy(oldParent.gameObject);
            else
                DestroyImmediate(oldParent.gameObject);
        }

        GameObject wallObj = new GameObject(WALL_PARENT_NAME);
        wallObj.transform.SetParent(transform, false);

        Vector3 terrainPos = terrain.transform.position;
        Vector3 terrainSize = terrain.terrainData.size;

        // Each edge line sits inset units inside the terrain. With the terrain at the origin,
        // inset 1 and thickness 1, leftX is 1 and the left wall's centre is at x 0.5, so the wall
        // spans x 0 to 1.
        float leftX = terrainPos.x + inset;
        float rightX = terrainPos.x + terrainSize.x - inset;
        float bottomZ = terrainPos.z + inset;
        float topZ = terrainPos.z + terrainSize.z - inset;
        // Walls start at the terrain object's y position and rise wallHeight whatever the
        // heightmap holds; the centre y is baseY plus half the height.
        float baseY = terrainPos.y;

        // Side walls run the terrain's depth minus both insets and are centred on the middle of
        // the z range.
        CreateWall(
            position: new Vector3(leftX - wallThickness / 2f, baseY + wallHeight / 2f, terrainPos.z + terrainSize.z / 2f),
            scale: new Vector3(wallThickness, wallHeight, terrainSize.z - 2 * inset),
            parent: wallObj.transform,
            name: "Left"
        );

        CreateWall(
            position: new Vector3(rightX + wallThickness / 2f, baseY + wallHeight / 2f, terrainPos.z + terrainSize.z / 2f),
            scale: new Vector3(wallThickness, wallHeight, terrainSize.z - 2 * inset),
            parent: wallObj.transform,
            name: "Right"
        );

        // Bottom and top walls span the width minus both insets and sit just outside the inset
        // lines, mirroring the left and right walls.
        CreateWall(
            position: new Vector3(terrainPos.x + terrainSize.x / 2f, baseY + wallHeight / 2f, bottomZ - wallThickness / 2f),
            scale: new Vector3(terrainSize.x - 2 * inset, wallHeight, wallThickness),
            parent: wallObj.transform,
            name: "Bottom"
        );

        CreateWall(
            position: new Vector3(terrainPos.x + terrainSize.x / 2f, baseY + wallHeight / 2f, topZ + wallThickness / 2f),
            scale: new Vector3(terrainSize.x - 2 * inset, wallHeight, wallThickness),
            parent: wallObj.transform,
            name: "Top"
        );
    }

    private void CreateWall(Vector3 position, Vector3 scale, Transform parent, string name)
    {
        // A primitive cube is one unit on each side, so the local scale passed in equals the
        // wall's size in world units.
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.name = "BoundaryWall_" + name;
        wall.transform.position = position;
        wall.transform.localScale = scale;
        // Parenting with worldPositionStays true keeps the world-space position and scale set above,
        // whatever offset or scale the parent chain has.
        wall.transform.SetParent(parent, true);

        // Without a debug material the renderer is removed, which leaves a wall that cannot be
        // seen but still collides.
        if (debugMaterial != null)
            wall.GetComponent<Renderer>().sharedMaterial = debugMaterial;
        else
            DestroyImmediate(wall.GetComponent<Renderer>());

        DestroyImmediate(wall.GetComponent<MeshCollider>());
        wall.AddComponent<BoxCollider>();
    }
}
