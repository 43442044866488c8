// Stands in for UnityEngine.Scripting.PreserveAttribute and
// UnityEngine.Serialization.FormerlySerializedAsAttribute. Preserve only guards code from the
// engine's linker; FormerlySerializedAs names the field's old serialized name.
using System;

namespace UnityEngine.Scripting
{
    /// <summary>Keeps the marked code from being stripped; no effect here. Partial classes repeat it on several parts.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct
        | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method
        | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event
        | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false, AllowMultiple = true)]
    public class PreserveAttribute : System.Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>The field was serialized under oldName before; data under that name still loads into it.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        private readonly string _oldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            _oldName = oldName;
        }

        public string oldName => _oldName;
    }
}
