/*
 * Stores the value as a PlayerPrefs string under Key; Load passes defaultValue to
 * PlayerPrefs.GetString for a key that is missing.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
    public class ComplexPrefsString : ComplexPrefsValue<string>
    {
        public ComplexPrefsString(string key, string defaultValue = null) : base(key, defaultValue) { }

        protected override void Save() => PlayerPrefs.SetString(Key, _value);

        protected override string Load(string defaultValue = null) => PlayerPrefs.GetString(Key, defaultValue);
    }
}
