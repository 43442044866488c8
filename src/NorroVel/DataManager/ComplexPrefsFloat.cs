/*
 * Stores the value directly as a PlayerPrefs float under Key and returns defaultValue when that
 * key has never been written.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
	public class ComplexPrefsFloat : ComplexPrefsValue<float>
	{
		public ComplexPrefsFloat(string key, float defaultValue = 0f) : base(key, defaultValue) { }

		protected override void Save() => PlayerPrefs.SetFloat(Key, _value);

		protected override float Load(float defaultValue = 0f) => PlayerPrefs.GetFloat(Key, defaultValue);
	}
}
