/*
 * Swaps an Image's sprite and size for the current language. Each instance adds itself to a static
 * list on Awake and removes itself on destroy, so TranslateAll can refresh every live image after
 * a language change; each instance also applies itself once on Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Localizations
{
	[RequireComponent(typeof(Image))]
	public class LocalizationImage : MonoBehaviour
	{
		private static readonly List<LocalizationImage> _list = new ();

		[Serializable]
		public struct LocalizationParams
		{
			public Sprite sprite;
			public Vector2 size;
		}

		[Serializable] 
		public class LocalizationDictionary : global::Tools.ClientSerializableDictionary<LocalizationLanguage, LocalizationParams>
		{
		}

		/// <summary>
		/// Table of sprite and size per language set in the inspector; the entries start with no
		/// sprite and zero size.
		/// </summary>
		[SerializeField]
		private LocalizationDictionary _paramsNew = new ()
		{
			{LocalizationLanguage.English, default(LocalizationParams)}, 
			{LocalizationLanguage.Russian, default(LocalizationParams)}, 
			{LocalizationLanguage.French, default(LocalizationParams)}, 
			{LocalizationLanguage.Turkish, default(LocalizationParams)}, 
			{LocalizationLanguage.German, default(LocalizationParams)}, 
			{LocalizationLanguage.Italian, default(LocalizationParams)}, 
			{LocalizationLanguage.Japanese, default(LocalizationParams)}, 
			{LocalizationLanguage.Korean, default(LocalizationParams)}, 
			{LocalizationLanguage.Portuguese, default(LocalizationParams)}, 
			{LocalizationLanguage.Spanish, default(LocalizationParams)}, 
			{LocalizationLanguage.Chinese, default(LocalizationParams)}, 
		};
		
		private Image _image;

		private void Awake()
		{
			_image = GetComponent<Image>();
			_list.Add(this);
		}

		private void Start()
		{
			Translate(this);
		}

		private void OnDestroy()
		{
			_list.Remove(this);
		}

		public static void TranslateAll()
		{
			_list.ForEach(item => { item.Translate(item); });
		}

		private void Translate(LocalizationImage item)
		{
			var key = LocalizationManager.CurrentLanguage;
			// Falls back to the default language when the current one has no entry or no sprite.
			// The default language must then be in the table, or the indexer throws.
			if (!item._paramsNew.TryGetValue(key, out var parameters) || parameters.sprite == null)
			{
				key = LocalizationManager.DefaultLanguage;
				parameters = item._paramsNew[key];
			}

			item._image.sprite = parameters.sprite;
			item._image.rectTransform.sizeDelta = parameters.size;
		}
	}
}
