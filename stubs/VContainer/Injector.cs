// Stands in for VContainer's reflection injector: picks constructors and fills [Inject] fields, properties and methods.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace VContainer
{
    internal static class Injector
    {
        private const BindingFlags DeclaredInstance =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class TypeInfo
        {
            public ConstructorInfo Constructor;
            public ParameterInfo[] ConstructorParameters;
            public string ConstructorError;
            public List<FieldInfo> Fields;
            public List<(PropertyInfo Property, MethodInfo Setter, FieldInfo BackingField)> Properties;
            public List<(MethodInfo Method, ParameterInfo[] Parameters)> Methods;
        }

        private static readonly ConcurrentDictionary<Type, TypeInfo> Cache = new ConcurrentDictionary<Type, TypeInfo>();

        private static TypeInfo Analyze(Type type) => Cache.GetOrAdd(type, Build);

        private static TypeInfo Build(Type type)
        {
            var info = new TypeInfo();

            // Constructor: the one marked [Inject]; otherwise the public one with most parameters;
            // a type with no public constructor falls back to its non-public ones.
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = ctors.Where(c => c.IsDefined(typeof(InjectAttribute), false)).ToArray();
            if (marked.Length > 1)
                info.ConstructorError = $"{type.FullName} has more than one constructor marked [Inject].";
            else if (marked.Length == 1)
                info.Constructor = marked[0];
            else
            {
                var pool = ctors.Where(c => c.IsPublic).ToArray();
                if (pool.Length == 0) pool = ctors;
                info.Constructor = pool.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                if (info.Constructor == null && !type.IsValueType)
                    info.ConstructorError = $"{type.FullName} has no constructor the container can call.";
            }
            info.ConstructorParameters = info.Constructor?.GetParameters() ?? Array.Empty<ParameterInfo>();

            // Members, base class first, so a base's [Inject] members are filled before a derived one's.
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Add(t);
            chain.Reverse();

            info.Fields = new List<FieldInfo>();
            info.Properties = new List<(PropertyInfo, MethodInfo, FieldInfo)>();
            info.Methods = new List<(MethodInfo, ParameterInfo[])>();
            var seenProperties = new HashSet<string>();
            var seenMethods = new HashSet<MethodInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(DeclaredInstance))
                    if (f.IsDefined(typeof(InjectAttribute), false))
                        info.Fields.Add(f);

                foreach (var p in t.GetProperties(DeclaredInstance))
                {
                    if (!p.IsDefined(typeof(InjectAttribute), false) || p.GetIndexParameters().Length > 0) continue;
                    var setter = p.GetSetMethod(true);
                    FieldInfo backing = null;
                    if (setter == null)
                    {
                        backing = t.GetField($"<{p.Name}>k__BackingField", DeclaredInstance);
                        if (backing == null)
                            throw new VContainerException(type,
                                $"[Inject] property {t.FullName}.{p.Name} has no setter and no backing field to fill.");
                    }
                    // An override marked again in a derived class is filled once.
                    var baseDefinition = setter != null ? setter.GetBaseDefinition() : null;
                    var key = baseDefinition != null
                        ? baseDefinition.DeclaringType.FullName + "::" + p.Name
                        : t.FullName + "::" + p.Name;
                    if (!seenProperties.Add(key)) continue;
                    info.Properties.Add((p, setter, backing));
                }

                foreach (var m in t.GetMethods(DeclaredInstance))
                {
                    if (!m.IsDefined(typeof(InjectAttribute), false)) continue;
                    if (m.IsGenericMethodDefinition)
                        throw new VContainerException(type, $"[Inject] method {t.FullName}.{m.Name} is generic.");
                    var root = m.GetBaseDefinition();
                    if (!seenMethods.Add(root)) continue;
                    // A virtual [Inject] method runs its most derived override.
                    var target = m.IsVirtual ? FindOverride(type, m) : m;
                    info.Methods.Add((target, target.GetParameters()));
                }
            }
            return info;
        }

        private static MethodInfo FindOverride(Type type, MethodInfo method)
        {
            var root = method.GetBaseDefinition();
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(DeclaredInstance))
                    if (m.Name == method.Name && m.GetBaseDefinition() == root)
                        return m;
            }
            return method;
        }

        /// <summary>Calls the chosen constructor with its parameters resolved from <paramref name="container"/>.</summary>
        public static object Construct(Type type, Container container)
        {
            var info = Analyze(type);
            if (info.ConstructorError != null) throw new VContainerException(type, info.ConstructorError);
            if (info.Constructor == null) return Activator.CreateInstance(type); // a struct with no constructor
            var args = ResolveParameters(type, info.ConstructorParameters, container, ".ctor");
            try
            {
                return info.Constructor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Fills the [Inject] fields, then properties, then calls the [Inject] methods.</summary>
        public static void InjectMembers(object instance, Container container)
        {
            if (instance == null) return;
            var type = instance.GetType();
            var info = Analyze(type);

            foreach (var f in info.Fields)
                f.SetValue(instance, ResolveMember(type, f.FieldType, f.Name, container));

            foreach (var (p, setter, backing) in info.Properties)
            {
                var value = ResolveMember(type, p.PropertyType, p.Name, container);
                try
                {
                    if (setter != null) setter.Invoke(instance, new[] { value });
                    else backing.SetValue(instance, value);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            foreach (var (m, parameters) in info.Methods)
            {
                var args = ResolveParameters(type, parameters, container, m.Name);
                try
                {
                    m.Invoke(instance, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private static object ResolveMember(Type owner, Type memberType, string memberName, Container container)
        {
            if (container.TryResolveInternal(memberType, out var value)) return value;
            throw new VContainerException(memberType,
                $"Cannot inject {owner.FullName}.{memberName}: no registration for {memberType.FullName}.{container.DescribeChain()}");
        }

        private static object[] ResolveParameters(Type owner, ParameterInfo[] parameters, Container container, string what)
        {
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (container.TryResolveInternal(p.ParameterType, out var value))
                    args[i] = value;
                else if (p.HasDefaultValue)
                    args[i] = p.DefaultValue;
                else
                    throw new VContainerException(p.ParameterType,
                        $"Cannot resolve parameter '{p.Name}' of {owner.FullName}.{what}: no registration for {p.ParameterType.FullName}.{container.DescribeChain()}");
            }
            return args;
        }
    }
}
