/*
 * Wraps one PlayerPrefs entry with a stored value and a separate visible value for display. Every
 * Set writes the stored value, and listeners follow the visible value through OnVisibleChanged.
 * The stored value loads lazily on the first read, and subclasses supply the typed Save and Load.
 */
using System;
using UnityEngine;

namespace NorroVel.DataManager
{
    public abstract class ComplexPrefsValue<T>
    {
        public readonly string Key;

        public event Action<T> OnVisibleChanged;

        protected bool _inited;

        protected T _defaultValue;
        protected T _value;
        /// <summary>
        /// Can lag behind _value after Set is called with changeVisible false, until UpdateVisible
        /// or SetVisible changes it.
        /// </summary>
        protected T _visibleValue;

        public virtual bool IsNew => !PlayerPrefs.HasKey(Key);

        public ComplexPrefsValue(string key, T defaultValue = default)
        {
        	Key = key;
        	_defaultValue = defaultValue;
        }

        public void Set(T value, bool changeVisible = true)
        {
        	_value = value;
        	_inited = true;
        	Save();
        	
        	if (changeVisible)
        		SetVisible(value);
        }

        public void UpdateVisible()
        {
        	SetVisible(_value);
        }
		
        public void SetVisible(T value)
		{
			_visibleValue = value;
			OnVisibleChanged?.Invoke(value);
		}
        
        public T GetValue()
        {
            if (_inited)
                return _value;

            // On the first read, both values start from the loaded entry, or from _defaultValue
            // when the entry is absent.
            _value = _visibleValue = Load(_defaultValue);
            _inited = true;

            return _value;
        }

        public T GetVisibleValue()
        {
        	if (!_inited)
        		_visibleValue = GetValue();

        	return _visibleValue;
        }

        public void UpdateDefaultValue(T value) => _defaultValue = value;
        public override string ToString() => GetVisibleValue().ToString();

        protected abstract void Save(); 
        protected abstract T Load(T defaultValue = default);
    }
}
