// Stands in for VContainer's IContainerBuilder and ContainerBuilder: collects registrations and builds a container.
using System;
using System.Collections.Generic;

namespace VContainer
{
    public interface IContainerBuilder
    {
        /// <summary>Registers T, made through its constructor (the [Inject] one, else the one with most parameters).</summary>
        RegistrationBuilder Register<T>(Lifetime lifetime);

        /// <summary>Registers T, made by calling <paramref name="factory"/> with the container.</summary>
        RegistrationBuilder Register<T>(Func<IObjectResolver, T> factory, Lifetime lifetime);

        /// <summary>Registers an object made elsewhere; the container hands it out as is and never disposes it.</summary>
        RegistrationBuilder RegisterInstance<T>(T instance);

        /// <summary>Runs <paramref name="callback"/> once the container is built, before the entry points.</summary>
        void RegisterBuildCallback(Action<IObjectResolver> callback);
    }

    public class ContainerBuilder : IContainerBuilder
    {
        private readonly List<RegistrationBuilder> _builders = new List<RegistrationBuilder>();
        private readonly List<Action<IObjectResolver>> _buildCallbacks = new List<Action<IObjectResolver>>();

        public RegistrationBuilder Register<T>(Lifetime lifetime)
        {
            var type = typeof(T);
            if (type.IsAbstract || type.IsInterface)
                throw new VContainerException(type,
                    $"{type.FullName} is abstract or an interface; register a concrete type and use As<{type.Name}>().");
            var builder = new RegistrationBuilder(type, lifetime);
            builder.Create = container => Injector.Construct(type, container);
            builder.Complete = (container, instance) => Injector.InjectMembers(instance, container);
            return Add(builder);
        }

        public RegistrationBuilder Register<T>(Func<IObjectResolver, T> factory, Lifetime lifetime)
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            var builder = new RegistrationBuilder(typeof(T), lifetime);
            builder.Create = container => factory(container);
            return Add(builder);
        }

        public RegistrationBuilder RegisterInstance<T>(T instance)
        {
            var builder = new RegistrationBuilder(instance != null ? instance.GetType() : typeof(T), Lifetime.Singleton)
            {
                DefaultServiceType = typeof(T),
                HasFixedInstance = true,
                FixedInstance = instance,
                OwnsInstance = false
            };
            return Add(builder);
        }

        public void RegisterBuildCallback(Action<IObjectResolver> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            _buildCallbacks.Add(callback);
        }

        internal T Add<T>(T registrationBuilder) where T : RegistrationBuilder
        {
            _builders.Add(registrationBuilder);
            return registrationBuilder;
        }

        internal List<Registration> BuildRegistrations()
        {
            var list = new List<Registration>(_builders.Count);
            for (int i = 0; i < _builders.Count; i++)
                list.Add(_builders[i].Build(i));
            return list;
        }

        internal IReadOnlyList<Action<IObjectResolver>> BuildCallbacks => _buildCallbacks;

        /// <summary>Builds a root container and runs the build callbacks.</summary>
        public IObjectResolver Build()
        {
            var container = new Container(this, null);
            container.RunBuildCallbacks();
            return container;
        }

        internal static ContainerBuilder From(IContainerBuilder builder)
        {
            if (builder is ContainerBuilder own) return own;
            throw new ArgumentException("Only the builder VContainer hands to Configure can take this registration.", nameof(builder));
        }
    }
}
