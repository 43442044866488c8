// Stands in for PurrNet's start-up step that runs every [RegisterPackers] method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PurrNet.Packing
{
    /// <summary>
    /// Finds every static method marked <see cref="RegisterPackersAttribute"/> in the loaded
    /// assemblies that can see this one, and runs each once, lowest order first. The networking
    /// stand-in calls <see cref="RunRegisterPackers"/> when the first NetworkManager starts; the
    /// packers also call it on first use, and assemblies loaded later are picked up then.
    /// </summary>
    public static class PackerRegistry
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<MethodInfo> _ran = new HashSet<MethodInfo>();
        private static readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        private static readonly HashSet<Type> _registered = new HashSet<Type>();
        // Bumped by every assembly load; a run brings _doneVersion up to the version it started at.
        private static int _loadVersion = 1;
        private static volatile int _doneVersion;
        private static bool _hooked;
        [ThreadStatic] private static bool _running;

        /// <summary>Runs the [RegisterPackers] methods not run yet. Safe to call any number of times.</summary>
        public static void RunRegisterPackers()
        {
            lock (_lock)
            {
                if (_running)
                    return;
                _running = true;
                try
                {
                    RunLocked();
                }
                finally
                {
                    _running = false;
                }
            }
        }

        private static void RunLocked()
        {
            if (!_hooked)
            {
                _hooked = true;
                AppDomain.CurrentDomain.AssemblyLoad += (_, _) => System.Threading.Interlocked.Increment(ref _loadVersion);
            }
            int version = System.Threading.Volatile.Read(ref _loadVersion);

            var self = typeof(PackerRegistry).Assembly;
            var selfName = self.GetName().Name;
            var pending = new List<(int order, string key, MethodInfo method)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || !_scanned.Add(asm))
                    continue;
                if (asm != self && !asm.GetReferencedAssemblies().Any(n => n.Name == selfName))
                    continue;
                foreach (var type in GetTypes(asm))
                {
                    if (type == null || type.ContainsGenericParameters)
                        continue;
                    MethodInfo[] methods;
                    try
                    {
                        methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    foreach (var method in methods)
                    {
                        var attr = method.GetCustomAttribute<RegisterPackersAttribute>();
                        if (attr == null || method.GetParameters().Length != 0 || method.ContainsGenericParameters)
                            continue;
                        if (_ran.Contains(method))
                            continue;
                        pending.Add((attr.order, type.FullName + "." + method.Name, method));
                    }
                }
            }

            foreach (var (_, key, method) in pending.OrderBy(p => p.order).ThenBy(p => p.key, StringComparer.Ordinal))
            {
                if (!_ran.Add(method))
                    continue;
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine($"[PurrNet] [RegisterPackers] {key} failed: {e.InnerException}");
                }
            }
            _doneVersion = version;
        }

        /// <summary>Runs the registrations if that has not happened yet or new assemblies were loaded since.</summary>
        public static void EnsureInitialized()
        {
            if (_doneVersion != System.Threading.Volatile.Read(ref _loadVersion) && !_running)
                RunRegisterPackers();
        }

        /// <summary>Types given a packer by registration (rather than a default).</summary>
        public static bool IsRegistered(Type type)
        {
            lock (_registered)
                return _registered.Contains(type);
        }

        internal static void NoteRegistered(Type type)
        {
            lock (_registered)
                _registered.Add(type);
        }

        private static IEnumerable<Type> GetTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
