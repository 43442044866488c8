/*
 * Wraps one remote setting: a boxed default value, its key and, once wired, four native getters.
 * GetInt, GetFloat, GetString and GetBool return the default when asked for it or when
 * IsRemoteValid rejects the remote value, and otherwise return the remote value through the
 * GetRemote* helpers. IsRemoteValid calls the getter that matches the default's type and then an
 * optional custom check, and treats any exception as invalid.
 */
using System;
using Newtonsoft.Json;

namespace NorroVel.RemoteConfig
{
    public class RemoteConfigValue : IRemoteConfigValue, IRemoteNativeWrapper
    {
        protected Func<int?> _intGetter;
        protected Func<float?> _floatGetter;
        protected Func<string> _stringGetter;
	    protected Func<bool?> _boolGetter;

	    protected bool _isCouldBeEmpty;
	    
	    /// <summary>
	    /// These flags are set from the default's runtime type. A default of any other type, such
	    /// as double or long, leaves all four false, so only the custom check decides validity.
	    /// </summary>
	    protected bool _isString;
	    protected bool _isInt;
	    protected bool _isFloat;
	    protected bool _isBool;

	    protected Func<RemoteConfigValue, bool> _customValidation;
	    
	    public object DefaultValue { get; }
	    
	    
	    public string Key { get; set; }
	    
	    public bool _isSetNative { get; private set; }

		public RemoteConfigValue(object defaultValue, string key, Func<RemoteConfigValue, bool> customValidation = null, bool couldBeEmptyString = false)
		{
			DefaultValue = defaultValue;
			Key = key;

			_isString = defaultValue is string;
			_isInt = defaultValue is int;
			_isFloat = defaultValue is float;
			_isBool = defaultValue is bool;
			
			// Only strings can be empty. A default of "" accepts an empty remote string even when
			// couldBeEmptyString is false.
			_isCouldBeEmpty = _isString && (couldBeEmptyString || string.IsNullOrEmpty(defaultValue as string));
			
			_customValidation = customValidation;
		}

		public void InitializeNative(Func<int?> intGetter, Func<float?> floatGetter, Func<string> stringGetter, Func<bool?>  boolGetter)
		{
			_intGetter = intGetter;
			_floatGetter = floatGetter;
			_stringGetter = stringGetter;
			_boolGetter = boolGetter;

			// Until this runs the getters are null. The GetRemote* methods then throw
			// NullReferenceException, but IsRemoteValid catches it, so the typed getters return
			// the default.
			_isSetNative = true;
		}
		
		public double GetRemoteDouble()
        {
            float? floatValue = _floatGetter();

            // A null remote value falls back to the default, cast to float.
            if (floatValue == null)
                floatValue = GetFloat(true);

            return floatValue.Value;
        }
        
        public long GetRemoteLong()
        {
	        int? intValue = _intGetter();

            if (intValue == null)
                intValue = GetInt(true);

            return intValue.Value;
        }

        public string GetRemoteString()
        {
            string stringValue = _stringGetter();

            // The marker string means the native source had no value, so the default is returned
            // instead.
            if (stringValue == "UNDEFINE_STRING_REMOTE_VALUE")
                stringValue = GetString(true);

            return stringValue;
        }
        
        public bool GetRemoteBool()
        {
            bool? boolValue = _boolGetter();
            
            if (boolValue == null)
                boolValue = GetBool(true);

            return boolValue.Value;
        }
        
        
        

        public int GetInt(bool isDefault = false)
        {
            // DefaultValue must be a boxed int, otherwise these casts throw InvalidCastException.
            if (isDefault)
	            return (int)DefaultValue;
            
	        if (!IsRemoteValid())
                return (int) DefaultValue;
            
            return (int)GetRemoteLong();
        }

        public float GetFloat(bool isDefault = false)
        {
            if (isDefault)
	            return (float)DefaultValue;
            
	        if (!IsRemoteValid())
                return (float) DefaultValue;
            
            return (float)GetRemoteDouble();
        }

        public string GetString(bool isDefault = false)
        {
            if (isDefault)
	            return(string)DefaultValue;
            
	        if (!IsRemoteValid())
                return (string) DefaultValue;
            
            return GetRemoteString();
        }
        
        public bool GetBool(bool isDefault = false)
        {
	        // An int default is read as a flag: 1 is true and any other number is false, so 2
	        // gives false.
	        if(_isInt)
		        return GetInt(isDefault) == 1;
	        
	        if (isDefault)
		        return (bool)DefaultValue;
	        
	        if (!IsRemoteValid())
                return (bool) DefaultValue;
            
            return GetRemoteBool();
        }

        public bool IsDefault()
        {
            // Returns false both when the remote value differs from the default and when it is not
            // valid.
            if (!IsRemoteValid())
                return false;
            
            if (_isString)
                return (string)DefaultValue == GetRemoteString();

            if (_isInt)
                return (int)DefaultValue == (int)GetRemoteLong();

            // Floats count as equal within 0.001, so 0.5 and 0.5004 match.
            if (_isFloat)
                return Math.Abs((float)DefaultValue - (float)GetRemoteDouble()) < 0.001f;

            if (_isBool)
                return (bool) DefaultValue == GetRemoteBool();

            return false;
        }

        public bool IsRemoteValid()
        {
            try
            {
                if(_isString && string.IsNullOrEmpty(_stringGetter()) && !_isCouldBeEmpty)
                    return false;

                // The getter results are discarded; calling them only checks that they do not
                // throw, for example on a failing cast.
                if(_isInt)
                    _intGetter();

                if(_isFloat)
                    _floatGetter();

                if(_isBool)
                    _boolGetter();

                // With no custom check, any value that passed the type checks is valid.
                return _customValidation?.Invoke(this) ?? true;
            }
            catch (Exception e)
            {
                // Exceptions from the getters or from the custom check, including those thrown
                // inside RemoteValueValidators, all count as invalid.
                return false;
            }
        }
    }
}
