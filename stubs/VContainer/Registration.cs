// Stands in for VContainer's registration records and RegistrationBuilder (As<T>, AsSelf, AsImplementedInterfaces).
using System;
using System.Collections.Generic;

namespace VContainer
{
    /// <summary>One finished registration: what it is, which types it answers to, and how to make and fill it.</summary>
    internal sealed class Registration
    {
        public Type ImplementationType;
        public Type[] ServiceTypes;
        public Lifetime Lifetime;
        /// <summary>Makes the object (constructor, factory, prefab copy). Runs under the circular-dependency guard.</summary>
        public Func<Container, object> Create;
        /// <summary>Finishes the object once it is cached ([Inject] members, hierarchy injection). May be null.</summary>
        public Action<Container, object> Complete;
        /// <summary>Objects the container made itself are disposed with it; given instances are not.</summary>
        public bool OwnsInstance;
        public bool IsEntryPoint;
        public bool HasFixedInstance;
        public object FixedInstance;
        /// <summary>For a given instance: fill its [Inject] members when the container is built.</summary>
        public bool InjectFixedInstanceOnBuild;
        public int Order;

        public override string ToString() => ImplementationType?.FullName ?? "(unknown)";
    }

    /// <summary>Returned by every Register call; chooses the types the registration answers to.</summary>
    public class RegistrationBuilder
    {
        internal readonly Type ImplementationType;
        internal readonly Lifetime Lifetime;
        internal readonly List<Type> InterfaceTypes = new List<Type>();
        internal Type DefaultServiceType;
        internal Func<Container, object> Create;
        internal Action<Container, object> Complete;
        internal bool OwnsInstance = true;
        internal bool IsEntryPoint;
        internal bool HasFixedInstance;
        internal object FixedInstance;
        internal bool InjectFixedInstanceOnBuild;

        internal RegistrationBuilder(Type implementationType, Lifetime lifetime)
        {
            ImplementationType = implementationType ?? throw new ArgumentNullException(nameof(implementationType));
            Lifetime = lifetime;
            DefaultServiceType = implementationType;
        }

        public RegistrationBuilder As<TInterface>() => As(typeof(TInterface));

        public RegistrationBuilder As<TInterface1, TInterface2>() => As(typeof(TInterface1)).As(typeof(TInterface2));

        public RegistrationBuilder As(Type interfaceType)
        {
            if (interfaceType == null) throw new ArgumentNullException(nameof(interfaceType));
            if (!interfaceType.IsAssignableFrom(ImplementationType))
                throw new VContainerException(interfaceType,
                    $"{ImplementationType.FullName} is not assignable to {interfaceType.FullName}, so it cannot be registered as it.");
            AddServiceType(interfaceType);
            return this;
        }

        public RegistrationBuilder AsSelf()
        {
            AddServiceType(ImplementationType);
            return this;
        }

        public RegistrationBuilder AsImplementedInterfaces()
        {
            foreach (var i in ImplementationType.GetInterfaces())
                AddServiceType(i);
            return this;
        }

        private void AddServiceType(Type type)
        {
            if (!InterfaceTypes.Contains(type)) InterfaceTypes.Add(type);
        }

        internal Registration Build(int order)
        {
            var services = InterfaceTypes.Count > 0 ? InterfaceTypes.ToArray() : new[] { DefaultServiceType };
            return new Registration
            {
                ImplementationType = ImplementationType,
                ServiceTypes = services,
                Lifetime = Lifetime,
                Create = Create,
                Complete = Complete,
                OwnsInstance = OwnsInstance,
                IsEntryPoint = IsEntryPoint,
                HasFixedInstance = HasFixedInstance,
                FixedInstance = FixedInstance,
                InjectFixedInstanceOnBuild = InjectFixedInstanceOnBuild,
                Order = order
            };
        }
    }
}
