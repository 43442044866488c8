using UnityEngine;

/// <summary>
/// Scene-wide client presentation settings: the click and level-up effects, the area skill cursor,
/// the length of click rays and the number of action bar slots the keyboard reaches. The last
/// awakened instance is Instance.
/// </summary>
public class ClientSettings : MonoBehaviour
{
    /// <summary>
    /// Mouse cursor mode that shows the area skill cursor; the other modes are 0 normal, 1 attack,
    /// 2 targeted skill, 4 interact and 5 pick up.
    /// </summary>
    private const int AREA_SKILL_CURSOR = 3;

    public static ClientSettings Instance { get; private set; }

    public GameObject MousefxNormal;
    public GameObject MousefxAttack;
    public GameObject MousefxInteract;
    public GameObject AreaSkillCursorObj;
    public GameObject LevelUpEffect;
    public float MaxDistanceForRayCast = 100f;
    /// <summary>
    /// Digit keys 1 to 0 reach slots 0 to 9; keys past this count are ignored.
    /// </summary>
    public int MaxSkillOnPanel = SaveData.DataStorage.ActionBarProgress.DefaultSlotsPerPage;

    private void Awake()
    {
        Instance = this;
        SetMouseCursor(0);
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Switches the mouse cursor mode; the area skill cursor object is active only in the area
    /// skill mode.
    /// </summary>
    public void SetMouseCursor(int cursor)
    {
        if (AreaSkillCursorObj != null)
            AreaSkillCursorObj.SetActive(cursor == AREA_SKILL_CURSOR);
    }
}
