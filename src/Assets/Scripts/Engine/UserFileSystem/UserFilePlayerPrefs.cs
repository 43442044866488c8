/*
 * Stores and reads settings through Unity's PlayerPrefs key-value store, using each fileName as
 * the key, so each method only forwards its arguments. JSON objects are kept as their string form
 * and parsed back into a new JSONObject on read. Writes go to PlayerPrefs and are flushed to disk
 * by PlayerPrefs when Save is called.
 */
using UnityEngine;

namespace Assets.Scripts.Engine.UserFileSystem
{
    class UserFilePlayerPrefs : IUserFile
    {
        public void SetString(string fileName, string data)
        {
            PlayerPrefs.SetString(fileName, data);
        }

        public string GetString(string fileName)
        {
            return PlayerPrefs.GetString(fileName);
        }

        public string GetString(string fileName, string defaultData)
        {
            return PlayerPrefs.GetString(fileName, defaultData);
        }

        public void SetFloat(string fileName, float data)
        {
            PlayerPrefs.SetFloat(fileName, data);
        }

        public float GetFloat(string fileName)
        {
            return PlayerPrefs.GetFloat(fileName);
        }

        public float GetFloat(string fileName, float defaultData)
        {
            return PlayerPrefs.GetFloat(fileName, defaultData);
        }

        public void SetInt(string fileName, int data)
        {
            PlayerPrefs.SetInt(fileName, data);
        }

        public int GetInt(string fileName)
        {
            return PlayerPrefs.GetInt(fileName);
        }

        public int GetInt(string fileName, int defaultData)
        {
            return PlayerPrefs.GetInt(fileName, defaultData);
        }

        public void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// The object is stored as the string from its ToString, so data must not be null.
        /// </summary>
        public void SetJSONObject(string fileName, JSONObject data)
        {
            this.SetString(fileName, data.ToString());
        }

        /// <summary>
        /// The read uses an empty string as its default, so a missing key and a stored empty string
        /// both return null rather than an empty JSONObject.
        /// </summary>
        public JSONObject GetJSONObject(string fileName)
        {
            string defaultValue = "";
            string jsonString = this.GetString(fileName, defaultValue);

            if(jsonString != defaultValue)
            {
                return new JSONObject(jsonString);
            }

            return null;
        }

        public void Save()
        {
            PlayerPrefs.Save();
        }

        public void Delete(string fileName)
        {
            PlayerPrefs.DeleteKey(fileName);
        }
    }
}
