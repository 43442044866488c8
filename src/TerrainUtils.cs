using UnityEngine;

/// <summary>
/// Utilities for terrain calculations and validation
/// Helper class สำหรับจัดการตำแหน่งบน Terrain
/// </summary>
public static class TerrainUtils
{
    /// <summary>
    /// Align position to terrain height
    /// ปรับความสูง position ให้อยู่บน Terrain ตาม Terrain ที่มี
    /// </summary>
    /// <param name="position">ตำแหน่งต้นทาง</param>
    /// <param name="alignedPosition">ตำแหน่งที่ปรับให้อยู่บน Terrain แล้ว</param>
    /// <param name="yOffset">ระยะห่างจาก Terrain (ค่าเริ่มต้น 0.1f)</param>
    /// <returns>true ถ้าหา Terrain เจอ</returns>
    public static bool TryAlignToTerrain(Vector3 position, out Vector3 alignedPosition, float yOffset = 0.1f)
    {
        // ตรวจสอบว่า position อยู่ในช่วง Terrain หรือไม่
        var terrains = Terrain.activeTerrains;
        // The first terrain whose XZ footprint contains the point wins. Bounds are inclusive, so a
        // shared edge goes to the earlier terrain in activeTerrains.
        foreach (var terrain in terrains)
        {
            var terrainPos = terrain.GetPosition();
            var terrainSize = terrain.terrainData.size;
            
            // ตรวจสอบ bounds
            bool inBoundsX = position.x >= terrainPos.x && 
                            position.x <= terrainPos.x + terrainSize.x;
            bool inBoundsZ = position.z >= terrainPos.z && 
                            position.z <= terrainPos.z + terrainSize.z;
            
            if (inBoundsX && inBoundsZ)
            {
                // Get height at position
                float terrainY = terrain.SampleHeight(position) + terrainPos.y;
                // SampleHeight is relative to the terrain origin, hence terrainPos.y is added to
                // get world height.
                alignedPosition = new Vector3(position.x, terrainY + yOffset, position.z);
                return true;
            }
        }
        
        // Off every terrain, the input comes back unchanged with false.
        alignedPosition = position;
        return false;
    }

    /// <summary>
    /// Check if position is on valid terrain
    /// ตรวจสอบว่าตำแหน่งอยู่บน Terrain ที่ถูกต้องหรือไม่
    /// </summary>
    /// <param name="position">ตำแหน่งที่ต้องการตรวจสอบ</param>
    /// <param name="maxHeightDiff">Y difference ที่ยอมรับได้ (ถ้า |position.y - terrain.y| > maxHeightDiff = false)</param>
    /// <returns>true ถ้า position อยู่บน Terrain ที่ถูกต้อง</returns>
    public static bool IsValidTerrainPosition(Vector3 position, float maxHeightDiff = 2f)
    {
        // Vector3.zero counts as unset and is rejected even when it lies over terrain.
        if (position.Equals(Vector3.zero))
        {
            return false;
        }

        var terrains = Terrain.activeTerrains;
        // Overlapping terrains are each tried; one out of tolerance does not stop the search.
        foreach (var terrain in terrains)
        {
            var terrainPos = terrain.GetPosition();
            var terrainSize = terrain.terrainData.size;
            
            bool inBoundsX = position.x >= terrainPos.x && 
                            position.x <= terrainPos.x + terrainSize.x;
            bool inBoundsZ = position.z >= terrainPos.z && 
                            position.z <= terrainPos.z + terrainSize.z;
            
            if (inBoundsX && inBoundsZ)
            {
                float terrainY = terrain.SampleHeight(position) + terrainPos.y;
                float heightDiff = Mathf.Abs(position.y - terrainY);
                
                // ยอมรับถ้า height diff <= maxHeightDiff
                if (heightDiff <= maxHeightDiff)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Validate and fix player spawn position
    /// ตรวจสอบความปลอดภัยของตำแหน่ง Player Spawn
    /// </summary>
    /// <param name="position">ตำแหน่งที่ต้องการ validate</param>
    /// <param name="defaultPosition">ตำแหน่ง default ถ้า position ไม่ถูกต้อง</param>
    /// <param name="maxHeightDiff">Height tolerance (ระยะห่างจาก Terrain ที่ยอมรับ)</param>
    /// <returns>ตำแหน่งที่ถูกต้อง</returns>
    public static Vector3 FixPlayerPosition(Vector3 position, Vector3 defaultPosition, float maxHeightDiff = 2f)
    {
        // ลอง align to terrain ก่อน
        if (TryAlignToTerrain(position, out Vector3 alignedPos, 0.1f))
        {
            // ถ้า position ห่างจาก Terrain เกิน maxHeightDiff ให้ใช้ aligned position
            if (Mathf.Abs(position.y - alignedPos.y) > maxHeightDiff)
            {
                // The comparison uses the aligned height, which includes the 0.1 offset. With
                // terrain at 10, y 13 differs by 2.9 and snaps to 10.1, while y 11 is kept.
                return alignedPos;
            }
            return position;
        }

        // ถ้า position ไม่ใช่ terrain ให้ใช้ aligned default position
        if (TryAlignToTerrain(defaultPosition, out Vector3 alignedDefault, 0.1f))
        {
            return alignedDefault;
        }

        // When the default is also off terrain, it is returned unaligned.
        return defaultPosition;
    }
}
