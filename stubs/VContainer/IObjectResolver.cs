// Stands in for VContainer's IObjectResolver and its generic Resolve/TryResolve extensions.
using System;

namespace VContainer
{
    /// <summary>A built container: hands out registered objects and fills [Inject] members.</summary>
    public interface IObjectResolver : IDisposable
    {
        /// <summary>The container this one was created from, or null for a root container.</summary>
        IObjectResolver Parent { get; }

        /// <summary>Returns the object registered for <paramref name="type"/>; throws VContainerException when none is.</summary>
        object Resolve(Type type);

        /// <summary>Like Resolve, but returns false instead of throwing when the type is not registered.</summary>
        bool TryResolve(Type type, out object resolved);

        /// <summary>Fills the [Inject] fields, properties and methods of an object made elsewhere.</summary>
        void Inject(object instance);

        /// <summary>Makes a child container: it sees this one's registrations and adds its own.</summary>
        IObjectResolver CreateScope(Action<IContainerBuilder> installation = null);
    }

    public static class IObjectResolverExtensions
    {
        public static T Resolve<T>(this IObjectResolver resolver)
        {
            return (T)resolver.Resolve(typeof(T));
        }

        public static bool TryResolve<T>(this IObjectResolver resolver, out T resolved)
        {
            if (resolver.TryResolve(typeof(T), out var value))
            {
                resolved = (T)value;
                return true;
            }

            resolved = default;
            return false;
        }
    }
}
