/*
 * Helpers that turn strings into LockitKey values, translate keys through LocalizationManager, and
 * build and merge per-language string tables from JSON. Merging covers only the languages in
 * RuntimeLocalizationTool.Langs and keeps existing keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace NorroVel.Localizations
{
	public static class LocalizationExtensions
	{
		public static string Translate(this LockitKey key, bool emptyIfNotFound = false)
		{
			return LocalizationManager.TranslateKey(key, emptyIfNotFound);
		}

		/// <summary>
		/// Tries the string as given, then its identifier form; blank or unmatched input gives
		/// LockitKey.none. Example: "menu-play" fails, becomes "menu_play", and parses if that
		/// member exists. Enum.TryParse also accepts numeric text.
		/// </summary>
		public static LockitKey ToLockitKey(this string key)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				return LockitKey.none;
			}

			if (System.Enum.TryParse(key, out LockitKey lockitKey))
			{
				return lockitKey;
			}

			return System.Enum.TryParse(key.ToLockitEnumName(), out lockitKey) ? lockitKey : LockitKey.none;
		}

		/// <summary>
		/// Every character that is not a letter, digit or underscore becomes '_', and '_' is
		/// prepended when the first character cannot start a name. Example: "2x-bonus" gives
		/// "_2x_bonus".
		/// </summary>
		public static string ToLockitEnumName(this string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return key;
			}

			var buffer = new StringBuilder(key.Length + 1);
			if (!IsLockitEnumNameStart(key[0]))
			{
				buffer.Append('_');
			}

			for (var i = 0; i < key.Length; i++)
			{
				var ch = key[i];
				buffer.Append(IsLockitEnumNamePart(ch) ? ch : '_');
			}

			return buffer.ToString();
		}

		private static bool IsLockitEnumNameStart(char value)
		{
			return value == '_' || char.IsLetter(value);
		}

		private static bool IsLockitEnumNamePart(char value)
		{
			return value == '_' || char.IsLetterOrDigit(value);
		}

		public static void MergeLockitDictionaries
		(
			this Dictionary<string, Dictionary<string, string>> main,
			Dictionary<string, Dictionary<string, string>> additional,
			StringBuilder outputConflicts = null)
		{
			var isOutput = outputConflicts != null;

			foreach (var lang in RuntimeLocalizationTool.Langs)
			{
				var key = LocalizationManager.GetLanguageKey(lang);
				if (!additional.ContainsKey(key)) continue;

				if (!main.ContainsKey(key))
				{
					main.Add(key, new Dictionary<string, string>());
				}

				foreach (var pair in additional[key])
				{
					// On a duplicate key the main value is kept; the clash is only recorded when a
					// builder was passed.
					if (main[key].ContainsKey(pair.Key))
					{
						if (isOutput)
						{
							outputConflicts.AppendLine(
								"Key: '" + pair.Key + ", Main lockit value: '" + main[key][pair.Key] +
								"', Additional lockit value: '" + pair.Value + "'");
						}
					}
					else
					{
						main[key].Add(pair.Key, pair.Value);
					}
				}
			}
		}

		public static Dictionary<string, Dictionary<string, string>> GenerateLockitDictionary(this string json)
		{
			var result = new Dictionary<string, Dictionary<string, string>>();
			// The result is never null: empty, malformed or null JSON gives an empty table.
			// Because it is built by merging into an empty table, only the language keys from
			// Langs survive.
			if (string.IsNullOrEmpty(json))
			{
				return result;
			}

			Dictionary<string, Dictionary<string, string>> additional;
			try
			{
				additional = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(
					json);
			}
			catch (Newtonsoft.Json.JsonException)
			{
				var previewLength = Mathf.Min(json.Length, 300);
				json.Substring(0, previewLength).Replace('\n', ' ').Replace('\r', ' ');
				return result;
			}

			if (additional == null)
			{
				return result;
			}

			MergeLockitDictionaries(result, additional);
			return result;
		}
	}
}
