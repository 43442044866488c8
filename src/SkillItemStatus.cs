/*
 * Fills one skill row with an icon, title, description and a level and SP price line, and wires
 * its button to report the player's choice. One SetView takes the next level and cost from the
 * caller and reports the skill ID on click. The other works out both values for one of four
 * attribute types from the player's SP attributes and reports the type together with the computed
 * cost.
 */
using System;
using Game.Skill;
using TMPro;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;

public class SkillItemStatus : MonoBehaviour
{
    private static readonly Color NormalPriceColor = Color.white;
    private static readonly Color LockedPriceColor = new Color(1f, 0.85f, 0.35f);
    private static readonly Color NotEnoughSpPriceColor = new Color(1f, 0.45f, 0.45f);
    private static readonly Color MaxLevelPriceColor = new Color(0.7f, 1f, 0.7f);

    [SerializeField] RawImage icon;
    [SerializeField] Button button;

    [SerializeField] TMP_Text titleSkill;
    [SerializeField] TMP_Text descriptionSkill;
    [SerializeField] TMP_Text priceSkill;

    public void SetView(Skill skillItem, int nextLevel, int nextCost, Action<int> action)
    {
        // Rows are reused, so old listeners are removed first; otherwise one click would run every
        // earlier callback as well.
        button.onClick.RemoveAllListeners();
        button.interactable = true;
        
        icon.texture = skillItem.skillIcon;
        titleSkill.text = skillItem.skillName;
        descriptionSkill.text = skillItem.GetDescriptionWithParameters();
        // Renders as e.g. "Level 3   150 SP ", using the caller's values unchanged.
        priceSkill.text = "Level " + nextLevel + "   " + nextCost + " SP ";
        priceSkill.color = NormalPriceColor;
        
        button.onClick.AddListener(() => { action?.Invoke(skillItem.skillID); });
    }

    public void SetView(PlayerStatus status, 
        PopupSkillLearn.SkillTypeStatus type,
        Texture2D skillIcon,
        string skillName,
        string description,
        Action<PopupSkillLearn.SkillTypeStatus, int> onClick)
    {
        button.onClick.RemoveAllListeners();
        button.interactable = true;
        
        icon.texture = skillIcon;
        titleSkill.text = skillName;
        descriptionSkill.text = description;
        
        
        var costSkill = 0;
        var nextLevelSkill = 0;
        switch (type)
        {
            case PopupSkillLearn.SkillTypeStatus.Attack:
            {
                nextLevelSkill = status.spAttribute.levelAtk + 1;
                // Cost is the base cost times the next level, e.g. baseAtk 50 at levelAtk 2 gives
                // Level 3 for 150 SP; the other three cases follow the same rule.
                costSkill = status.spAttribute.baseAtk * (status.spAttribute.levelAtk + 1);
                break;
            }
            case PopupSkillLearn.SkillTypeStatus.Defense:
            {
                nextLevelSkill = status.spAttribute.levelDef + 1;
                costSkill = status.spAttribute.baseDef * (status.spAttribute.levelDef + 1);
                break;
            }
            case PopupSkillLearn.SkillTypeStatus.Evasion:
            {
                nextLevelSkill = status.spAttribute.levelEvasion + 1;
                costSkill = status.spAttribute.baseEvasion * (status.spAttribute.levelEvasion + 1);
                break;
            }
            case PopupSkillLearn.SkillTypeStatus.Accuracy:
            {
                nextLevelSkill = status.spAttribute.levelAccuracy + 1;
                costSkill = status.spAttribute.baseAccuracy * (status.spAttribute.levelAccuracy + 1);
                break;
            }
            default:
                // An unknown type throws after the listeners were cleared and the texts set, which
                // leaves the button with no listener.
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
        
        priceSkill.text = "Level " + nextLevelSkill + "   " + costSkill + " SP ";
        priceSkill.color = NormalPriceColor;
        
        // The lambda captures costSkill from this call, so a click reports the cost that was
        // shown, even if the attributes change later.
        button.onClick.AddListener(() => { onClick?.Invoke(type, costSkill); });
    }
}
