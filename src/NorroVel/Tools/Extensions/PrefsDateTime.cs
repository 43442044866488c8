/*
 * Stores a DateTime preference. Value reads it through the base class's GetValue, and the two
 * overrides write and read it under Key through PlayerPrefsExtensions, passing the default on to
 * GetDate.
 */
using System;
using NorroVel.DataManager;

namespace NorroVel.Tools.Extensions
{
    /// <summary>
    /// A date kept in PlayerPrefs under Key through PlayerPrefsExtensions.SetDate/GetDate.
    /// </summary>
    public class PrefsDateTime : ComplexPrefsValue<DateTime>
    {
        public PrefsDateTime(string key, DateTime defaultValue = default) : base(key, defaultValue) { }

        public DateTime Value => GetValue();

        protected override void Save() => PlayerPrefsExtensions.SetDate(Key, _value);

        protected override DateTime Load(DateTime defaultValue = default) => PlayerPrefsExtensions.GetDate(Key, defaultValue);
    }
}
