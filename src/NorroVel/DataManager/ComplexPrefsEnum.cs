/*
 * Stores an enum under Key as its Int32 value, converting with Convert.ToInt32 both when saving
 * and when passing the default to PlayerPrefs.
 */
using System;
using UnityEngine;

namespace NorroVel.DataManager
{
    public class ComplexPrefsEnum<TEnum> : ComplexPrefsValue<TEnum> where TEnum : struct, IConvertible
    {
	    public ComplexPrefsEnum(string key, TEnum defaultValue = default) : base(key, defaultValue) {}
	    
	    private int ConvertToInt(TEnum value) => Convert.ToInt32(value);

	    protected override void Save() => PlayerPrefs.SetInt(Key, ConvertToInt(_value));
	    /// <summary>
	    /// Unboxing the boxed int straight to TEnum succeeds only for enums whose underlying type
	    /// is int.
	    /// </summary>
	    protected override TEnum Load(TEnum defaultValue = default) => (TEnum) (object) PlayerPrefs.GetInt(Key, ConvertToInt(defaultValue));
    }
}
