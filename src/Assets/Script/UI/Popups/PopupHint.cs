/*
 * Fills one hint window for an item, a skill or a status effect, and each Initialized overload
 * writes the same text fields and icon. Item views show a grade sprite, a description and a
 * formatted price. Skill views re-read the skill from the player's skill set, use the localized
 * name and description when present, and append coloured weapon and armour requirements.
 * Status-effect views show the effect's own data. The price label's prefab colour is captured
 * before the first view so later views can restore it.
 */
using Game.Skill;
using Game.Skill.Enum;
using Game.StatusEffects;
using NorroVel.Tools.Extensions;
using NorroVel.Windows;
using Menu;
using Player.Controller.PlayerSkill;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Script.UI.Popups
{
    class PopupHint : BaseWindow
    {
        private const string RequirementHeaderColor = "#FFD392";
        private const string RequirementLabelColor = "#C8D8FF";
        private const string RequirementValueColor = "#FFFFFF";
        private const string RequirementWarningColor = "#FF6B6B";

        [Header("Hint")]
        private Item _item;
        [SerializeField] private RawImage iconTexture;
        [SerializeField] private TMP_Text infoDescription;
        [SerializeField] private TMP_Text infoName;
        [SerializeField] private TMP_Text infoPrice;
        /// <summary>
        /// Prefab colour of the price label, captured once by CacheDefaultInfoPriceColor.
        /// </summary>
        private Color _defaultInfoPriceColor;
        private bool _infoPriceColorCached;
        
        [Header("Skills")]
        [SerializeField] private TMP_Text typeSkill;

        public void Initialized(Item item)
        {
            CacheDefaultInfoPriceColor();
            _item = item;
            SetView(_item);
        }
        
        public void Initialized(SkillType typeSkill, Skill skill)
        {
            CacheDefaultInfoPriceColor();
            if (skill == null) return;
            // The player's own copy is preferred, so level and requirements reflect the learned
            // skill; without a GameManager or a match, the passed skill is used.
            skill = global::Game.GameManager.I?.PlayerSkill?.FindSkill(typeSkill, skill.skillID) ?? skill;

            // Each explicit cast needs the skill to be the subclass that matches typeSkill, or it
            // throws; any other SkillType value leaves the view unchanged.
            switch (typeSkill)
            {
                case SkillType.Active:
                    SetSkillView((ActiveSkillAttack)skill, typeSkill, "Active");
                    break;
                case SkillType.Buff:
                    SetSkillView((ActiveSkillSupport)skill, typeSkill, "Buff");
                    break;
                case SkillType.Passive:
                    SetSkillView((PassiveSkill)skill, typeSkill, "Passive");
                    break;
                case SkillType.Command:
                    SetSkillView((CommandSkill)skill, typeSkill, "Command");
                    break;
            }
        }

        public void Initialized(StatusEffectData effectData)
        {
            CacheDefaultInfoPriceColor();
            if (effectData == null) return;

            infoDescription.text = effectData.description;
            // An effect with a blank name shows its RuntimeId instead.
            infoName.text = string.IsNullOrWhiteSpace(effectData.effectName) ? effectData.RuntimeId : effectData.effectName;
            iconTexture.texture = effectData.effectIcon;
            iconTexture.uvRect = effectData.effectIconUvRect;
            typeSkill.text = GetStatusEffectTypeLabel(effectData.effectType);
            // Effects have no price, so the label is cleared and its prefab colour is restored.
            infoPrice.text = string.Empty;
            infoPrice.color = _defaultInfoPriceColor;
        }

        private void SetSkillView(Skill skill, SkillType skillType, string skillTypeLabel)
        {
            if (skill == null) return;
            
            infoDescription.text = GetSkillDescription(skill, skillType);
            infoName.text = GetSkillName(skill);
            iconTexture.texture = skill.skillIcon;
            iconTexture.uvRect = new Rect(0, 0, 1, 1);
            typeSkill.text = skillTypeLabel;
            // With no GameManager, or when the player reports level 0 or less, the skill's own
            // level is shown and never goes below 1; skillLv 0 then gives Lv:1.
            int skillLevel = global::Game.GameManager.I?.PlayerSkill?.GetSkillCurrentLevel(skill.skillID) ?? 0;
            if (skillLevel <= 0)
            {
                skillLevel = Mathf.Max(1, skill.skillLv);
            }
            infoPrice.text = "Lv:" + skillLevel;

            infoPrice.color = _defaultInfoPriceColor;
        }

        private void CacheDefaultInfoPriceColor()
        {
            // Runs only once per instance and only when the label exists, so the first colour seen
            // is the one kept.
            if (_infoPriceColorCached || infoPrice == null) return;

            _defaultInfoPriceColor = infoPrice.color;
            _infoPriceColorCached = true;
        }

        private void SetView(Item item)
        {
            // Checks the field set by Initialized, which holds the same item as the parameter.
            if (_item == null)
            {
                Debug.LogError("PopupHint: _item is null!");
                return;
            }

            infoDescription.text = GetItemDescription(item);
            infoName.text = GetItemInfoName(_item);

            var itemData = ItemData.instance.Get_Item(_item.item_ID);
            // When the item ID is missing from ItemData, the name and description are still set,
            // but the icon and price keep their previous values.
            if (itemData != null)
            {
                iconTexture.texture = itemData.item_Img;
                iconTexture.uvRect = new Rect(0, 0, 1, 1);
                Helpers.AdenaFormatter.SetText(infoPrice, itemData.price);
            }
            else
            {
                Debug.LogError($"PopupHint: Item with ID {_item.item_ID} not found!");
            }
        }

        private static string GetItemInfoName(Item item)
        {
            return item.ItemName;
        }

        private static string GetSkillName(Skill skill)
        {
            // The localized key is skill_<id>_name; a blank translation falls back to the skill's
            // own name.
            string localizedName = NorroVel.Localizations.LocalizationManager.TranslateKey($"skill_{skill.skillID}_name");
            return string.IsNullOrWhiteSpace(localizedName) ? skill.skillName : localizedName;
        }

        private static string GetSkillDescription(Skill skill, SkillType skillType)
        {
            string localizedDescription = NorroVel.Localizations.LocalizationManager.TranslateKey($"skill_{skill.skillID}_descr");
            // The base text is the localized skill_<id>_descr or, if that is blank, the skill's
            // own description text, followed by its parameters.
            string description = BuildDescriptionWithParameters(
                string.IsNullOrWhiteSpace(localizedDescription) ? skill.GetDescriptionText() : localizedDescription,
                skill.parameters);
            string requirementDescription = GetItemRequirementDescription(skill, skillType);
            if (string.IsNullOrWhiteSpace(requirementDescription))
            {
                return description;
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                return requirementDescription;
            }

            // Any part that is blank is dropped; otherwise a blank line separates the description
            // from the requirements.
            return description.TrimEnd() + "\n\n" + requirementDescription;
        }

        private static string BuildDescriptionWithParameters(string description, string parameters)
        {
            // Example: description "Strikes. " with parameters "Power 50" becomes "Strikes." then
            // a newline then "Power 50", since trailing whitespace is trimmed first.
            if (string.IsNullOrWhiteSpace(description))
            {
                return parameters;
            }

            if (string.IsNullOrWhiteSpace(parameters))
            {
                return description;
            }

            return description.TrimEnd() + "\n" + parameters;
        }

        private static string GetItemRequirementDescription(Skill skill, SkillType skillType)
        {
            var requirement = skill != null ? skill.itemRequirement : null;

            // No requirement, or one that accepts anything, adds no text.
            if (requirement == null || requirement.IsAny)
            {
                return string.Empty;
            }

            // Parts are appended with no separators of their own, so any spacing or line breaks
            // come from the translated strings.
            StringBuilder builder = new StringBuilder(Colorize("popup_hint_requires".Translate(), RequirementHeaderColor));

            // The weapon and armour sections appear only when that part of the requirement is not
            // Any.
            if (requirement.weaponTypes != SkillWeaponRequirement.Any)
            {
                builder.Append(Colorize("popup_hint_weapon".Translate(), RequirementLabelColor));
                AppendWeaponRequirement(builder, requirement.weaponTypes);
            }

            if (requirement.armorTypes != SkillArmorRequirement.Any)
            {
                builder.Append(Colorize("popup_hint_armor".Translate(), RequirementLabelColor));
                AppendArmorRequirement(builder, requirement.armorTypes);
            }

            var playerSkill = global::Game.GameManager.I?.PlayerSkill;
            // The warning is appended only when a player skill set exists and reports the
            // requirement as unmet.
            builder.Append(playerSkill == null || playerSkill.IsSkillItemRequirementSatisfied(skill, skillType)
                ? ""
                : Colorize("popup_hint_current".Translate(), RequirementWarningColor));

            return builder.ToString();
        }

        /// <summary>
        /// The requirement is a flag set, and each matching bit adds its name; Sword|Bow gives
        /// Sword or Bow, each one coloured.
        /// </summary>
        private static void AppendWeaponRequirement(StringBuilder builder, SkillWeaponRequirement requirement)
        {
            bool hasPrevious = false;
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillWeaponRequirement.Sword) != 0, "Sword");
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillWeaponRequirement.Staff) != 0, "Staff");
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillWeaponRequirement.Dagger) != 0, "Dagger");
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillWeaponRequirement.Bow) != 0, "Bow");
        }

        private static void AppendArmorRequirement(StringBuilder builder, SkillArmorRequirement requirement)
        {
            bool hasPrevious = false;
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillArmorRequirement.Heavy) != 0, "Heavy");
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillArmorRequirement.Light) != 0, "Light");
            AppendRequirement(builder, ref hasPrevious, (requirement & SkillArmorRequirement.Robe) != 0, "Robe");
        }

        /// <summary>
        /// hasPrevious is shared by reference across one run of calls, so " or " goes only between
        /// names and never before the first.
        /// </summary>
        private static void AppendRequirement(StringBuilder builder, ref bool hasPrevious, bool isRequired, string label)
        {
            if (!isRequired)
            {
                return;
            }

            if (hasPrevious)
            {
                builder.Append(" or ");
            }

            builder.Append(Colorize(label, RequirementValueColor));
            hasPrevious = true;
        }

        private static string Colorize(string text, string color)
        {
            // Empty text yields an empty string rather than an empty colour tag.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return "<color=" + color + ">" + text + "</color>";
        }

        private static string GetItemDescription(Item item)
        {
            // Only equipment gets a grade line; other items show just their description with
            // parameters.
            var gradeSpriteTag = GetGradeSpriteTag(item);
            if (!string.IsNullOrEmpty(gradeSpriteTag))
            {
                var descriptionWithParameters = item.GetDescriptionWithParameters();
                return "Grade: " + gradeSpriteTag + "\n" + descriptionWithParameters;
            }
            
            return item.GetDescriptionWithParameters();
        }

        private static string GetGradeSpriteTag(Item item)
        {
            // Items whose equipment type is Null get no grade sprite.
            if (item.equipment_Type == global::Game.Slot.Enum.EquipmentType.Null)
            {
                return string.Empty;
            }

            // Each grade maps to an index into the TextMeshPro sprite asset used by the
            // description text; unlisted grades get no tag.
            switch (item.grade)
            {
                case global::Game.Slot.Enum.ItemGrade.NoGrade:
                    return "<sprite=0>";
                case global::Game.Slot.Enum.ItemGrade.DGrade:
                    return "<sprite=1>";
                case global::Game.Slot.Enum.ItemGrade.CGrade:
                    return "<sprite=2>";
                case global::Game.Slot.Enum.ItemGrade.BGrade:
                    return "<sprite=3>";
                case global::Game.Slot.Enum.ItemGrade.AGrade:
                    return "<sprite=4>";
                default:
                    return string.Empty;
            }
        }

        private static string GetStatusEffectTypeLabel(StatusEffectType effectType)
        {
            // Unlisted effect types fall back to the generic label Effect.
            switch (effectType)
            {
                case StatusEffectType.Buff:
                    return "Buff";
                case StatusEffectType.Debuff:
                    return "Debuff";
                case StatusEffectType.DamageOverTime:
                    return "Damage Over Time";
                case StatusEffectType.HealOverTime:
                    return "Heal Over Time";
                default:
                    return "Effect";
            }
        }
    }
}
