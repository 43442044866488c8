/*
 * Stores a bool under Key as the PlayerPrefs int 1 or 0; when loading, only a stored 1 reads as
 * true.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
	public class ComplexPrefsBool : ComplexPrefsValue<bool>
	{
		public ComplexPrefsBool(string key, bool defaultValue = false) : base(key, defaultValue) { }

		protected override void Save() => PlayerPrefs.SetInt(Key, _value ? 1 : 0);

		protected override bool Load(bool defaultValue = false) => PlayerPrefs.GetInt(Key, defaultValue ? 1 : 0) == 1;
	}
}
