/*
 * Stores a Vector2 as two PlayerPrefs floats under Key with the _X and _Y suffixes, flushing with
 * PlayerPrefs.Save on every write; each component falls back to its default on its own.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
	public class ComplexPrefsVector2 : ComplexPrefsValue<UnityEngine.Vector2>
	{
		public ComplexPrefsVector2(string key, Vector2 defaultValue = default) : base(key, defaultValue) { }

		protected override void Save()
		{
			PlayerPrefs.SetFloat(Key + "_X", _value.x);
			PlayerPrefs.SetFloat(Key + "_Y", _value.y);
			PlayerPrefs.Save();
		}

		protected override Vector2 Load(Vector2 defaultValue = default)
		{
			float x = PlayerPrefs.GetFloat(Key + "_X", defaultValue.x);
			float y = PlayerPrefs.GetFloat(Key + "_Y", defaultValue.y);

			return new Vector2(x, y);
		}
	}
}
