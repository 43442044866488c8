// Stand-in for UnityEngine.AndroidJavaClass / AndroidJavaObject: the bridge to Java on Android.
// This is not an Android player, so there is no Java side: calls do nothing and return default
// values.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string m_ClassName;

        internal AndroidJavaObject(string className, bool isClass)
        {
            m_ClassName = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default;

        public FieldType GetStatic<FieldType>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }
}
