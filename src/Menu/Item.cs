/*
 * Serializable item definition used as a purchasable entry, holding stats, visuals, crafting
 * inputs and display text. Stat fields are turned into a line of coloured parameter entries stored
 * in parameters, which GetDescriptionWithParameters joins to the localized description, or else to
 * the serialized one. RemoveParameterText strips signed, colour-wrapped stat entries from the
 * serialized description. Callers read parameters only after one of the Refresh methods has
 * rebuilt it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Game.Core.Interface;
using Game.Slot.Enum;
using NorroVel.Localizations;
using PurrNet.Packing;
using UnityEngine;

namespace Menu
{
    [Serializable]
    public class Item : IPurchasable
    {
        private const string DescriptionLocalizationSuffix = "_descr";

        public BottleType bottle_Type;
        public float criPercent;
        public float atkSpd;
        public float atkRange;
        public float moveSpd;
        public float delayForUse;
        /// <summary>
        /// Multiplier where 1 means no change; BuildParametersText shows it only when it is neither
        /// 0 nor 1.
        /// </summary>
        public float expRate = 1.0f;
        [Multiline]
        public string description = "Description Here";
        [Multiline]
        public string parameters = string.Empty;
        public EquipmentType equipment_Type;
        public ItemGrade grade;
        public bool gold;
        public int hp;
        public int mp;
        public int atk;
        public int def;
        public int evation;
        public int accuracy;
        public int exp;
        public int sp;
        public GameObject item_drop_Effect;
        public GameObject item_Effect;
        public int item_ID;
        public ItemTradeRestriction tradeRestriction;
        public Texture2D item_Img;
        /// <summary>
        /// When set, ItemName is translated from this key; otherwise item_Name is shown as entered.
        /// </summary>
        [SerializeField] private string _itemNameLocalizationKey;
        public string item_Name = "Item Name";
        public Sound.SFXUsedBottle item_Sfx;
        public string item_Type = "Item Type";
        public Mesh ItemWorld3D;
        public string ItemWorld3DMaterial;
        public Material ItemWorld3DMaterialAsset;
        public bool potion;
        public int price;
        public ClassType require_Class;
        public WeaponType weaponType;
        public ArmorType armorType;
        public RecipeType recipeType;
        
        //crated
        public bool canBeCrafted;
        /// <summary>
        /// Crafting data: the output count, the input items and an MP cost for one craft.
        /// </summary>
        public int countCrafted = 1;
        public List<RequiredItem> requiredItems;
        public int mpCraftCost;

        public int ItemId => item_ID;
        public int Price => price;
        public string ItemName
        {
            get
            {
                if (!string.IsNullOrEmpty(_itemNameLocalizationKey))
                    return LocalizationManager.TranslateKey(_itemNameLocalizationKey, true);

                return item_Name;
            }
        }
        public EquipmentType EquipmentType => equipment_Type;
        /// <summary>
        /// Potions report their raw accuracy. Equipment scales it through CombatAccuracyBalance and
        /// adds the weapon type's bonus, and that result is also what the ACY parameter entry
        /// shows.
        /// </summary>
        public int CombatAccuracyBonus =>
            potion
                ? accuracy
                : Game.Combat.CombatAccuracyBalance.ScaleEquipmentBonus(accuracy)
                    + Game.Combat.CombatAccuracyBalance.GetWeaponAccuracyBonus(weaponType);
        public int CombatEvasionBonus =>
            potion ? evation : Game.Combat.CombatAccuracyBalance.ScaleEquipmentBonus(evation);

        /// <summary>
        /// Potions other than HpFull keep whatever parameters text they already have; all other
        /// items rebuild it from their current stats.
        /// </summary>
        public void RefreshParameters()
        {
            if (potion && bottle_Type != BottleType.HpFull)
                return;

            parameters = BuildParametersText();
        }

        public void RefreshParametersAndCleanDescription()
        {
            RefreshParameters();
            description = RemoveParameterText(description);
        }

        /// <summary>
        /// If either part is blank the other is returned alone; otherwise the description's
        /// trailing whitespace is trimmed and the parameters go on a new line.
        /// </summary>
        public string GetDescriptionWithParameters()
        {
            RefreshParameters();

            string descriptionText = GetDescriptionText();
            if (string.IsNullOrWhiteSpace(descriptionText))
                return parameters;

            if (string.IsNullOrWhiteSpace(parameters))
                return descriptionText;

            return descriptionText.TrimEnd() + "\n" + parameters;
        }

        private string GetDescriptionText()
        {
            // The key is the item ID plus "_descr", for example 105_descr; a blank translation
            // falls back to the serialized description.
            string localizedDescription = LocalizationManager.TranslateKey(item_ID + DescriptionLocalizationSuffix, true);
            if (!string.IsNullOrWhiteSpace(localizedDescription))
                return localizedDescription;

            return description;
        }

        /// <summary>
        /// Entries follow a fixed order, and zero-valued stats are left out, so an item with only
        /// atk 12 yields a single ATK entry.
        /// </summary>
        private string BuildParametersText()
        {
            var builder = new StringBuilder();
            AppendParameter(builder, "HP", hp);
            AppendParameter(builder, "MP", mp);
            AppendParameter(builder, "ATK", atk);
            AppendParameter(builder, "DEF", def);
            AppendParameter(builder, "CRIT", criPercent);
            AppendParameter(builder, "ACY", CombatAccuracyBonus);
            AppendParameter(builder, "EVN", CombatEvasionBonus);
            AppendParameter(builder, "SPD", moveSpd);
            AppendParameter(builder, "ATK SPD", atkSpd);
            AppendParameter(builder, "ATK RNG", atkRange);

            if (!Mathf.Approximately(expRate, 0f) && !Mathf.Approximately(expRate, 1f))
                AppendParameter(builder, "EXP RATE", expRate);

            AppendParameter(builder, "EXP", exp);
            AppendParameter(builder, "SP", sp);

            return builder.ToString();
        }

        private static void AppendParameter(StringBuilder builder, string label, int value)
        {
            if (value == 0)
                return;

            AppendParameter(builder, label, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Floats are formatted with at most three decimals in the invariant culture: 1.23456
        /// becomes 1.235 and 0.5 stays 0.5.
        /// </summary>
        private static void AppendParameter(StringBuilder builder, string label, float value)
        {
            if (Mathf.Approximately(value, 0f))
                return;

            AppendParameter(builder, label, value.ToString("0.###", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The sign is moved in front of the label and the number is coloured. Example: ATK 12
        /// gives &lt;nobr&gt;+ATK &lt;color=#008000&gt;12&lt;/color&gt;&lt;/nobr&gt;, and DEF -3
        /// gives -DEF with 3 in #FF0000. Non-breaking spaces and nobr keep each entry on one line,
        /// and entries are separated by a plain space.
        /// </summary>
        private static void AppendParameter(StringBuilder builder, string label, string valueText)
        {
            bool isNegative = valueText.StartsWith("-", StringComparison.Ordinal);
            string color = isNegative ? "#FF0000" : "#008000";
            string noBreakingLabel = label.Replace(" ", "\u00A0");

            if (builder.Length > 0)
                builder.Append(' ');

            builder.Append("<nobr>");
            builder.Append(isNegative ? '-' : '+');
            builder.Append(noBreakingLabel);
            builder.Append("\u00A0");
            builder.Append("<color=");
            builder.Append(color);
            builder.Append(">");
            builder.Append(isNegative ? valueText.Substring(1) : valueText);
            builder.Append("</color></nobr>");
        }

        private static string RemoveParameterText(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return source;

            // Each match is a + or - sign, a stat label, then either a color-tagged value or a
            // [RRGGBB]value[-] block. Longer labels such as ATK SPD, EXP RATE and SPD come before
            // ATK, EXP and SP in the alternation so they are tried first.
            string parameterPattern = "[+-](?:HP|MP|ATK\\s+SPD|ATC\\s+SPD|ATK\\s+RNG|DEF|ATK|CRIT|CRT|ACY|EVN|SPD|EXP\\s+RATE|EXP|SP)\\s*(?:<color=#[0-9A-Fa-f]{6}>[^<]*</color>|\\[[0-9A-Fa-f]{6}\\][^\\[]*\\[-\\])";
            string cleaned = Regex.Replace(source, parameterPattern, string.Empty);
            // Removal leaves blank runs behind: trailing spaces or tabs before a line break are
            // dropped, and three or more line breaks collapse to one blank line.
            cleaned = Regex.Replace(cleaned, "[ \\t]+\\r?\\n", "\n");
            cleaned = Regex.Replace(cleaned, "(\\r?\\n){3,}", "\n\n");
            return cleaned.Trim();
        }
    }
}
