// Stands in for VContainer's container (scoped object resolver): lifetimes, collections, parents, disposal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace VContainer
{
    /// <summary>
    /// A built container. Singletons live in the container that registered them, Scoped objects in
    /// the container that resolves them, Transients are new on each resolve. A child container sees
    /// its parent's registrations; its own ones win. Objects the container made are disposed with it,
    /// last made first.
    /// </summary>
    internal sealed class Container : IObjectResolver
    {
        /// <summary>State shared by one container tree: one lock, one stack of objects under construction.</summary>
        private sealed class TreeState
        {
            public readonly object Sync = new object();
            public readonly List<Registration> Building = new List<Registration>();
        }

        private readonly TreeState _state;
        private readonly Container _parent;
        private readonly List<Registration> _registrations;
        private readonly Dictionary<Type, List<Registration>> _byServiceType = new Dictionary<Type, List<Registration>>();
        private readonly Dictionary<Registration, object> _instances = new Dictionary<Registration, object>();
        private readonly List<Action> _disposeActions = new List<Action>();
        private readonly List<Container> _children = new List<Container>();
        private readonly IReadOnlyList<Action<IObjectResolver>> _buildCallbacks;
        private bool _disposed;

        /// <summary>What owns this container (a LifetimeScope), or null.</summary>
        internal object Owner { get; set; }

        public IObjectResolver Parent => _parent;

        internal Container ParentContainer => _parent;

        internal bool IsDisposed => _disposed;

        internal Container(ContainerBuilder builder, Container parent)
        {
            _parent = parent;
            _state = parent != null ? parent._state : new TreeState();
            _registrations = builder.BuildRegistrations();
            _buildCallbacks = builder.BuildCallbacks.ToArray();
            foreach (var registration in _registrations)
            {
                foreach (var service in registration.ServiceTypes)
                {
                    if (!_byServiceType.TryGetValue(service, out var list))
                        _byServiceType[service] = list = new List<Registration>();
                    list.Add(registration);
                }
            }
            if (parent != null)
            {
                lock (_state.Sync)
                {
                    parent.ThrowIfDisposed();
                    parent._children.Add(this);
                }
            }
        }

        /// <summary>Registrations made in this container (not the parents'), in registration order.</summary>
        internal IReadOnlyList<Registration> OwnRegistrations => _registrations;

        /// <summary>Injects the given instances registered for injection, then runs the build callbacks.</summary>
        internal void RunBuildCallbacks()
        {
            lock (_state.Sync)
            {
                foreach (var registration in _registrations)
                    if (registration.HasFixedInstance && registration.InjectFixedInstanceOnBuild)
                        Injector.InjectMembers(registration.FixedInstance, this);
            }
            foreach (var callback in _buildCallbacks)
                callback(this);
        }

        public object Resolve(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (_state.Sync)
            {
                ThrowIfDisposed();
                if (TryResolveInternal(type, out var value)) return value;
                throw new VContainerException(type, $"No registration for {type.FullName}.{DescribeChain()}");
            }
        }

        public bool TryResolve(Type type, out object resolved)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            lock (_state.Sync)
            {
                ThrowIfDisposed();
                return TryResolveInternal(type, out resolved);
            }
        }

        public void Inject(object instance)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            lock (_state.Sync)
            {
                ThrowIfDisposed();
                Injector.InjectMembers(instance, this);
            }
        }

        public IObjectResolver CreateScope(Action<IContainerBuilder> installation = null)
        {
            var builder = new ContainerBuilder();
            installation?.Invoke(builder);
            var child = new Container(builder, this);
            child.RunBuildCallbacks();
            return child;
        }

        internal Container CreateChild(ContainerBuilder builder) => new Container(builder, this);

        /// <summary>Adds an action run when this container is disposed (after those added later).</summary>
        internal void AddDisposeAction(Action action)
        {
            lock (_state.Sync) _disposeActions.Add(action);
        }

        public void Dispose()
        {
            List<Container> children;
            List<Action> actions;
            lock (_state.Sync)
            {
                if (_disposed) return;
                _disposed = true;
                children = new List<Container>(_children);
                _children.Clear();
                actions = new List<Action>(_disposeActions);
                _disposeActions.Clear();
                _instances.Clear();
                _parent?._children.Remove(this);
            }

            ExceptionDispatchInfo first = null;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                try { children[i].Dispose(); }
                catch (Exception e) { first ??= ExceptionDispatchInfo.Capture(e); }
            }
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                try { actions[i](); }
                catch (Exception e) { first ??= ExceptionDispatchInfo.Capture(e); }
            }
            first?.Throw();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new VContainerException(typeof(Container), "The container has been disposed.");
        }

        // ---- resolution (callers hold the tree lock) ----

        internal bool TryResolveInternal(Type type, out object value)
        {
            if (type == typeof(IObjectResolver) || type == typeof(Container))
            {
                value = this;
                return true;
            }

            if (FindRegistration(type, out var registration, out var owner))
            {
                value = GetInstance(registration, owner);
                return true;
            }

            var element = CollectionElementType(type);
            if (element != null)
            {
                value = ResolveAll(element);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>The nearest registration for <paramref name="type"/>; within one container the last one wins.</summary>
        private bool FindRegistration(Type type, out Registration registration, out Container owner)
        {
            for (var c = this; c != null; c = c._parent)
            {
                if (c._byServiceType.TryGetValue(type, out var list) && list.Count > 0)
                {
                    registration = list[list.Count - 1];
                    owner = c;
                    return true;
                }
            }
            registration = null;
            owner = null;
            return false;
        }

        private static Type CollectionElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1) return type.GetElementType();
            if (!type.IsGenericType) return null;
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) ||
                definition == typeof(IReadOnlyCollection<>))
                return type.GetGenericArguments()[0];
            return null;
        }

        /// <summary>Every registration of <paramref name="element"/>, the root container's first, as an array.</summary>
        private Array ResolveAll(Type element)
        {
            var chain = new List<Container>();
            for (var c = this; c != null; c = c._parent) chain.Add(c);
            chain.Reverse();

            var items = new List<object>();
            foreach (var c in chain)
            {
                if (!c._byServiceType.TryGetValue(element, out var list)) continue;
                foreach (var registration in list)
                    items.Add(GetInstance(registration, c));
            }

            var array = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
            return array;
        }

        /// <summary>Resolves one of this container's own registrations (used to start entry points).</summary>
        internal object ResolveRegistration(Registration registration)
        {
            lock (_state.Sync)
            {
                ThrowIfDisposed();
                return GetInstance(registration, this);
            }
        }

        /// <summary>Resolves one registration made in <paramref name="owner"/> (this container or a parent).</summary>
        internal object GetInstance(Registration registration, Container owner)
        {
            if (registration.HasFixedInstance) return registration.FixedInstance;

            switch (registration.Lifetime)
            {
                case Lifetime.Singleton:
                    return owner.GetOrCreateCached(registration);
                case Lifetime.Scoped:
                    return GetOrCreateCached(registration);
                default:
                    return CreateNew(registration, cache: false);
            }
        }

        private object GetOrCreateCached(Registration registration)
        {
            ThrowIfDisposed();
            if (_instances.TryGetValue(registration, out var existing)) return existing;
            return CreateNew(registration, cache: true);
        }

        private object CreateNew(Registration registration, bool cache)
        {
            ThrowIfDisposed();
            var building = _state.Building;
            // This stub finds a cycle only when a resolve walks into it. VContainer itself checks
            // registrations for circular dependencies when the container is built, so a cycle that
            // is never resolved raises nothing here, although the real build throws.
            if (building.Contains(registration))
            {
                var start = building.IndexOf(registration);
                var cycle = string.Join(" -> ", building.Skip(start).Select(r => r.ImplementationType.FullName))
                            + " -> " + registration.ImplementationType.FullName;
                throw new VContainerException(registration.ImplementationType, $"Circular dependency: {cycle}");
            }

            object instance;
            building.Add(registration);
            var onStack = true;
            try
            {
                instance = registration.Create(this);
                if (cache)
                {
                    _instances[registration] = instance;
                    // Cached objects leave the guard before their members are filled, so two
                    // singletons may name each other through [Inject] members; constructors may not.
                    building.RemoveAt(building.Count - 1);
                    onStack = false;
                }
                if (registration.OwnsInstance && instance is IDisposable disposable)
                    _disposeActions.Add(disposable.Dispose);

                try
                {
                    registration.Complete?.Invoke(this, instance);
                }
                catch
                {
                    if (cache) _instances.Remove(registration);
                    throw;
                }
            }
            finally
            {
                if (onStack) building.RemoveAt(building.Count - 1);
            }
            return instance;
        }

        /// <summary>" (while resolving A -> B)" for error messages, or empty.</summary>
        internal string DescribeChain()
        {
            var building = _state.Building;
            if (building.Count == 0) return string.Empty;
            return " (while resolving " + string.Join(" -> ", building.Select(r => r.ImplementationType.FullName)) + ")";
        }
    }
}
