// Stands in for VContainer.Unity's entry point dispatcher: Initialize and Start after build, Tick every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VContainer.Unity
{
    /// <summary>
    /// Runs the entry points of one container's own registrations. A registration counts when it
    /// was made with RegisterEntryPoint, or when it answers to IInitializable / IStartable /
    /// ITickable (for instance through AsImplementedInterfaces). Start runs: every entry point is
    /// created, then every Initialize runs, then every Start, in registration order; from the next
    /// frame on, Tick runs in EngineLoop.EarlyUpdate (before the MonoBehaviours' Update) until
    /// the container is disposed.
    /// </summary>
    internal sealed class EntryPointRunner
    {
        private readonly Container _container;
        private ITickable[] _tickables = Array.Empty<ITickable>();
        private bool _hooked;
        private bool _stopped;

        private EntryPointRunner(Container container)
        {
            _container = container;
        }

        public static EntryPointRunner Run(Container container)
        {
            var runner = new EntryPointRunner(container);
            runner.RunCore();
            return runner;
        }

        private void RunCore()
        {
            var entries = new List<(Registration Registration, object Instance)>();
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var registration in _container.OwnRegistrations)
            {
                if (!registration.IsEntryPoint &&
                    !Answers<IInitializable>(registration) &&
                    !Answers<IStartable>(registration) &&
                    !Answers<ITickable>(registration))
                    continue;
                var instance = _container.ResolveRegistration(registration);
                if (instance == null || !seen.Add(instance)) continue;
                entries.Add((registration, instance));
            }

            foreach (var (registration, instance) in entries)
                if (Runs<IInitializable>(registration, instance, out var initializable))
                    initializable.Initialize();

            foreach (var (registration, instance) in entries)
                if (Runs<IStartable>(registration, instance, out var startable))
                    startable.Start();

            var tickables = new List<ITickable>();
            foreach (var (registration, instance) in entries)
                if (Runs<ITickable>(registration, instance, out var tickable))
                    tickables.Add(tickable);
            _tickables = tickables.ToArray();

            if (_stopped || _container.IsDisposed) return;
            if (_tickables.Length > 0)
            {
                EngineLoop.EarlyUpdate += Tick;
                _hooked = true;
            }
            _container.AddDisposeAction(Stop);
        }

        private static bool Answers<T>(Registration registration)
            => Array.IndexOf(registration.ServiceTypes, typeof(T)) >= 0;

        private static bool Runs<T>(Registration registration, object instance, out T entry) where T : class
        {
            entry = instance as T;
            return entry != null && (registration.IsEntryPoint || Answers<T>(registration));
        }

        private void Tick()
        {
            foreach (var tickable in _tickables)
            {
                if (_stopped || _container.IsDisposed) break;
                try
                {
                    tickable.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Unhooks Tick; runs when the container is disposed, before its objects are.</summary>
        public void Stop()
        {
            _stopped = true;
            if (_hooked)
            {
                EngineLoop.EarlyUpdate -= Tick;
                _hooked = false;
            }
        }
    }
}
