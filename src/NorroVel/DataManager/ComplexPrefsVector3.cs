/*
 * Stores a Vector3 as three PlayerPrefs floats under Key with the _X, _Y and _Z suffixes, flushing
 * with PlayerPrefs.Save on every write.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
	public class ComplexPrefsVector3 : ComplexPrefsValue<UnityEngine.Vector3>
	{
		public ComplexPrefsVector3(string key, Vector3 defaultValue = default) : base(key, defaultValue) { }

		protected override void Save()
		{
			PlayerPrefs.SetFloat(Key + "_X", _value.x);
			PlayerPrefs.SetFloat(Key + "_Y", _value.y);
			PlayerPrefs.SetFloat(Key + "_Z", _value.z);
			PlayerPrefs.Save();
		}

		protected override Vector3 Load(Vector3 defaultValue = default)
		{
			float x = PlayerPrefs.GetFloat(Key + "_X", defaultValue.x);
			float y = PlayerPrefs.GetFloat(Key + "_Y", defaultValue.y);
			// Missing components take their defaults one by one, so a partly written entry mixes
			// stored parts with default parts.
			float z = PlayerPrefs.GetFloat(Key + "_Z", defaultValue.z);

			return new Vector3(x, y, z);
		}
	}
}
