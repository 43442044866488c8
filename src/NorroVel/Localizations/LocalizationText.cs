/*
 * Keeps UI text components filled with translated text. Each LocalizationText registers its
 * component and Rule in a static dictionary on Start and leaves it on destroy. Add writes the text
 * at once, and TranslateAll rewrites each registered text after a language change. A Rule turns a
 * LockitKey or a string key into text, with format arguments, prefix, postfix and optional
 * uppercasing.
 */
using System.Collections.Generic;
using NorroVel.Tools.Extensions;
using RoboRyanTron.SearchableEnum;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

namespace NorroVel.Localizations
{
	public class LocalizationText : MonoBehaviour
	{
		/// <summary>
		/// Keyed by component, so adding the same component again replaces its rule.
		/// </summary>
		private static readonly Dictionary<Component, Rule> _array = new ();
		public Rule rule;

		private void Awake()
		{
			// A non-empty string key overrides the enum chosen in the inspector. If the key does
			// not parse, the enum becomes none and the string key is used.
			rule.ValidateKey();
		}

		private void Start()
		{
			Add(this, rule);
		}

		private void OnDestroy()
		{
			Remove(this);
		}

		public void UpdateView()
		{
			Translate(this, rule);
		}

		/// <summary>
		/// A component with TextMeshPro never updates a legacy Text. With
		/// SkipChangeVisibleIfnNotTranslated set, an empty translation leaves the existing text in
		/// place.
		/// </summary>
		private static void Translate(Component component, Rule rule)
		{
			var contentSizeFitter = component.GetComponent<ContentSizeFitter>();

			var textMeshPro = component.GetComponent<TextMeshProUGUI>();
			if (textMeshPro)
			{
				if (!string.IsNullOrEmpty(rule.GetText()) || !rule.SkipChangeVisibleIfnNotTranslated)
				{
					textMeshPro.text = rule.GetText();
					if (contentSizeFitter)
					{
						// Refits the width to the new text.
						contentSizeFitter.SetLayoutHorizontal();
					}
				}

				return;
			}

			var text = component.GetComponent<Text>();
			if (text)
			{
				if (!string.IsNullOrEmpty(rule.GetText()) || !rule.SkipChangeVisibleIfnNotTranslated)
				{
					text.text = rule.GetText();
					if (contentSizeFitter)
					{
						contentSizeFitter.SetLayoutHorizontal();
					}
				}
			}
		}

		private static void Translate(KeyValuePair<Component, Rule> pair)
		{
			Translate(pair.Key, pair.Value);
		}

		public static void TranslateAll()
		{
			foreach (var pair in _array)
			{
				Translate(pair);
			}
		}

		public static void Add(Component component, Rule rule)
		{
			_array[component] = rule;
			Translate(component, rule);
		}

		public static void Remove(Component component)
		{
			if (_array.ContainsKey(component))
			{
				_array.Remove(component);
			}
		}

		private void OnValidate()
		{
			rule.ValidateKey();
		}
	}

	[System.Serializable]
	public struct Rule
	{
		[SerializeField] private string key;
		
		[SearchableEnum]
		public LockitKey lockitKey;
	
		public string prefix;
		public string postfix;
		public string[] formats;

		public bool Upcase;
		public bool SkipChangeVisibleIfnNotTranslated;
		public bool EmptyIfNotTranslate;

		/// <summary>
		/// With formats, the translation is used as a composite format, e.g. "Level {0}" with ["5"]
		/// gives "Level 5"; a placeholder with no matching argument makes string.Format throw.
		/// </summary>
		public string GetText()
		{
			string result;
			if (formats == null || formats.Length == 0)
			{
				result = prefix + GetKeyTranslate() + postfix;
			}
			else
			{
				result = prefix + string.Format(GetKeyTranslate(), formats) + postfix;
			}

			if (Upcase)
			{
				// Turkish text is uppercased with a culture fixed by its identifier; other
				// languages use the current culture.
				result = LocalizationManager.CurrentLanguage == LocalizationLanguage.Turkish ?
					result.ToUpper(System.Globalization.CultureInfo.GetCultureInfo(1033))
					: result.ToUpper();
			}

			return result;
		}

		public void ValidateKey()
		{
			if (!string.IsNullOrEmpty(key))
			{
				lockitKey = key.ToLockitKey();
			}
		}

		private string GetKeyTranslate()
		{
			// The enum key takes precedence; EmptyIfNotTranslate applies only to the string path,
			// so an untranslated enum key shows its own name.
			return lockitKey != LockitKey.none ? lockitKey.Translate() : key.Translate(EmptyIfNotTranslate);
		}

		/// <summary>
		/// Stores the enum and its name together, so ValidateKey resolves to the same value; each
		/// format argument is turned into a string at once.
		/// </summary>
		public static Rule Create(LockitKey lockitKey, params object[] formatStrings)
		{
			return new Rule()
			{
				key = lockitKey.ToString(),
				lockitKey = lockitKey,
				formats = formatStrings.Select(a => a.ToString()).ToArray()
			};
		}

		public static Rule CreateP(LockitKey lockitKey, string prefix, string postfix, params object[] formatStrings)
		{
			return new Rule()
			{
				key = lockitKey.ToString(),
				lockitKey = lockitKey,
				prefix = prefix,
				postfix = postfix,
				formats = formatStrings.Select(a => a.ToString()).ToArray()
			};
		}
		
		[System.Obsolete ("Use method 'Create(LockitKey lockitKey, params object[] formatStrings)' instead")]
		public static Rule Create(string key, params object[] formatStrings)
		{
			return new Rule()
			{
				key = key,
				lockitKey = key.ToLockitKey(),
				formats = formatStrings.Select(a => a.ToString()).ToArray()
			};
		}

		[System.Obsolete ("Use method 'CreateP(LockitKey lockitKey, string prefix, string postfix, params object[] formatStrings)' instead")]
		public static Rule CreateP(string key, string prefix, string postfix, params object[] formatStrings)
		{
			return new Rule()
			{
				key = key,
				lockitKey = key.ToLockitKey(),
				prefix = prefix,
				postfix = postfix,
				formats = formatStrings.Select(a => a.ToString()).ToArray()
			};
		}
	}
}
