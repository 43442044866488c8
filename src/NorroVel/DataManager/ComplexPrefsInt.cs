/*
 * Stores an int under Key and adds arithmetic helpers that read the current stored value, compute
 * the new one, then Set it, which saves it and optionally updates the visible value.
 */
using UnityEngine;

namespace NorroVel.DataManager
{
    public class ComplexPrefsInt : ComplexPrefsValue<int>
    {
        public ComplexPrefsInt(string key, int defaultValue = 0) : base(key, defaultValue) { }

        protected override void Save() => PlayerPrefs.SetInt(Key, _value);

        protected override int Load(int defaultValue = 0) => PlayerPrefs.GetInt(Key, defaultValue);
        
        public void Add(int delta, bool changeVisible = true) => Set(GetValue() + delta, changeVisible);
        
        public void Multiply(int mult, bool changeVisible = true) => Set(GetValue() * mult, changeVisible);
        
        /// <summary>
        /// The product is truncated toward zero: 5 * 1.5f gives 7.5, which is stored as 7.
        /// </summary>
        public void Multiply(float mult, bool changeVisible = true) => Set((int)(GetValue() * mult), changeVisible);

        /// <summary>
        /// The same instance is changed and returned, so prefix and postfix forms give the same
        /// object, and the visible value and its listeners update too.
        /// </summary>
        public static ComplexPrefsInt operator ++(ComplexPrefsInt value)
        {
	        value.Set(value.GetValue() + 1);
	        return value;
        }

        public static ComplexPrefsInt operator --(ComplexPrefsInt value)
        {
	        value.Set(value.GetValue() - 1);
	        return value;
        }

        public static implicit operator int(ComplexPrefsInt value) => value.GetValue();
    }
}
