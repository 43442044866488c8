// Stands in for VContainer.Unity's LifetimeScope: a MonoBehaviour that builds a container from Configure and runs its entry points.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VContainer.Unity
{
    /// <summary>
    /// Build() calls Configure, builds the container (a child of Parent's when one is set), runs
    /// the RegisterBuildCallback callbacks, then the entry points: Initialize, then Start, both
    /// before Build returns; Tick every following frame before Update. Awake builds when autoRun
    /// is on. OnDestroy (or Dispose) disposes the container: ticks stop, then the IDisposable
    /// objects it made are disposed, last made first, and the GameObjects it made are destroyed.
    /// </summary>
    public class LifetimeScope : MonoBehaviour, IDisposable
    {
        /// <summary>Build in Awake. A scope built by hand (Build from code) has this off.</summary>
        public bool autoRun = true;

        [NonSerialized] private Container _container;
        [NonSerialized] private EntryPointRunner _runner;
        [NonSerialized] private LifetimeScope _parent;
        [NonSerialized] private List<Action<IContainerBuilder>> _extraInstallers;

        /// <summary>The built container, or null before Build and after disposal.</summary>
        public IObjectResolver Container => _container;

        /// <summary>The scope whose container this one's is a child of; set before Build.</summary>
        public LifetimeScope Parent
        {
            get => _parent;
            set => _parent = value;
        }

        protected virtual void Awake()
        {
            if (autoRun) Build();
        }

        protected virtual void OnDestroy()
        {
            DisposeCore();
        }

        protected virtual void Configure(IContainerBuilder builder)
        {
        }

        public void Build()
        {
            // Building again replaces the previous container.
            if (_container != null) DisposeCore();

            Container parentContainer = null;
            if (_parent != null)
            {
                if (_parent.Container == null) _parent.Build();
                parentContainer = _parent._container;
            }

            var builder = new ContainerBuilder();
            Configure(builder);
            if (_extraInstallers != null)
                foreach (var install in _extraInstallers)
                    install(builder);

            var container = parentContainer != null ? parentContainer.CreateChild(builder) : new Container(builder, null);
            container.Owner = this;
            _container = container;

            container.RunBuildCallbacks();
            _runner = EntryPointRunner.Run(container);
        }

        /// <summary>Makes a child scope on a new GameObject under this one, built with <paramref name="installation"/>.</summary>
        public LifetimeScope CreateChild(Action<IContainerBuilder> installation = null, string childScopeName = null)
        {
            var go = new GameObject(string.IsNullOrEmpty(childScopeName) ? "LifetimeScope (Child)" : childScopeName);
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            var child = go.AddComponent<LifetimeScope>();
            child._parent = this;
            if (installation != null)
                child._extraInstallers = new List<Action<IContainerBuilder>> { installation };
            go.SetActive(true);
            return child;
        }

        /// <summary>Disposes the container and destroys this scope's GameObject.</summary>
        public void Dispose()
        {
            DisposeCore();
            if (this != null && gameObject != null) Destroy(gameObject);
        }

        private void DisposeCore()
        {
            var runner = _runner;
            var container = _container;
            _runner = null;
            _container = null;
            runner?.Stop();
            container?.Dispose();
        }
    }
}
