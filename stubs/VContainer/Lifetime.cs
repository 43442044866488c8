// Stands in for VContainer's Lifetime enum, [Inject] attribute and VContainerException.
using System;

namespace VContainer
{
    /// <summary>How long a registered object lives: one per container tree, one per scope, or a new one per resolve.</summary>
    public enum Lifetime
    {
        Transient,
        Singleton,
        Scoped
    }

    /// <summary>Marks the constructor to use, or a field, property or method to fill after construction.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method,
        AllowMultiple = false, Inherited = true)]
    public sealed class InjectAttribute : Attribute
    {
    }

    /// <summary>Thrown for unregistered types, circular dependencies and other container misuse.</summary>
    public class VContainerException : Exception
    {
        public Type InvalidType { get; }

        public VContainerException(Type invalidType, string message) : base(message)
        {
            InvalidType = invalidType;
        }

        public VContainerException(Type invalidType, string message, Exception inner) : base(message, inner)
        {
            InvalidType = invalidType;
        }
    }
}
