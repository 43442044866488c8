using UnityEngine;
using System.Collections.Generic;
using NorroVel.Localizations;
using NorroVel.Tools;
using System;
using Newtonsoft.Json;

namespace Game.Skill
{
	[Serializable]
	public class Skill : IAutoInjectable
	{
		/// <summary>
		/// The localization key is prefix, skill ID and suffix joined. For example, skillID 7 gives
		/// "skill_item_7_descr".
		/// </summary>
		private const string ItemSkillDescriptionLocalizationPrefix = "skill_item_";
		private const string DescriptionLocalizationSuffix = "_descr";

		[Tooltip("Порядковый индекс скилла внутри списка. Нужен для сортировки и внутренней адресации.")]
		public int skillIndex = 0;
		[Tooltip("Отображаемое имя скилла в UI и логах.")]
		public string skillName = "";
		/// <summary>
		/// Left out of Newtonsoft JSON serialization.
		/// </summary>
		[JsonIgnore]
		public Texture2D skillIcon;
		[Tooltip("Уникальный ID скилла. Используется кодом, сейвом и связями между системами.")]
		public int skillID;
		[Tooltip("Описание скилла, которое игрок видит в подсказках и окнах информации.")]
		[Multiline]
		public string description = "This is player skill.";
		[Tooltip("Автоматически оформленные параметры влияния скилла на характеристики.")]
		[ReadOnlyInInspector]
		[Multiline]
		public string parameters = string.Empty;
		[Tooltip("Текущий уровень скилла.")]
		public int skillLv = 1;
		/// <summary>
		/// Joins the resolved description and the parameters text with a newline. If either one is
		/// null or whitespace, only the other is returned, which may itself be empty or null.
		/// </summary>
		public string GetDescriptionWithParameters()
		{
			string resolvedDescription = GetDescriptionText();
			if (string.IsNullOrWhiteSpace(resolvedDescription))
				return parameters;
			if (string.IsNullOrWhiteSpace(parameters))
				return resolvedDescription;

			// TrimEnd removes trailing whitespace or newlines, so the parameters start on the very
			// next line.
			return resolvedDescription.TrimEnd() + "\n" + parameters;
		}

		/// <summary>
		/// Looks up the localized key for this skillID. If the lookup gives null or whitespace, it
		/// returns the serialized description instead.
		/// </summary>
		public string GetDescriptionText()
		{
			string localizedDescription = LocalizationManager.TranslateKey(
				ItemSkillDescriptionLocalizationPrefix + skillID + DescriptionLocalizationSuffix, true);
			return string.IsNullOrWhiteSpace(localizedDescription) ? description : localizedDescription;
		}
		[Tooltip("Стоимость изучения или прокачки скилла в SP, если механика это использует.")]
		public int skillSpCost;
		[Tooltip("Минимальный уровень персонажа, с которого этот скилл доступен.")]
		public int unlockLevel = 1;
		[Tooltip("Уровни персонажа, на которых открываются следующие уровни прокачки этого скилла.")]
		public List<int> upgradeUnlockLevels = new List<int>();
		[Tooltip("Множитель стоимости прокачки между уровнями скилла.")]
		public float upgradeCostMultiplier = 1.5f;
		[Tooltip("Шаг усиления эффекта при прокачке скилла.")]
		public float upgradeEffectStep = 0.15f;
		[Tooltip("Нужно ли изучать этот скилл отдельно. Для банок и системных скиллов обычно выключено.")]
		public bool isNeedLearn = true;
		[Tooltip("Нужно ли показывать этот скилл в интерфейсе игрока.")]
		public bool isNeedShow = true;
		[Tooltip("Требования к экипировке для использования активного скилла или применения пассивного эффекта.")]
		public SkillItemRequirement itemRequirement = new SkillItemRequirement();
		[Tooltip("Задержка перед повторным использованием скилла.")]
		public float delayToUse = 0;
		
	}
}
