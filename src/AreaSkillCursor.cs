using UnityEngine;

/// <summary>
/// Ground marker of an area skill being aimed; its unit-sized footprint is scaled to the skill's
/// area.
/// </summary>
public class AreaSkillCursor : MonoBehaviour
{
    /// <summary>
    /// The skill area is a radius, so the marker's X and Z scale become its diameter; the height is
    /// kept.
    /// </summary>
    public void ConvertSizeSkillArea(float skillArea)
    {
        float diameter = Mathf.Max(0f, skillArea) * 2f;
        transform.localScale = new Vector3(diameter, transform.localScale.y, diameter);
    }
}
