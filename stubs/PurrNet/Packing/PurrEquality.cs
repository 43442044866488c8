// Stands in for PurrNet's PurrEquality<T> / PurrEquality: the equality packing uses to tell whether a value changed.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PurrNet.Packing
{
    /// <summary>
    /// Equality of two values of <typeparamref name="T"/>: a registered comparison if any, else
    /// <see cref="IPurrEquatable{T}.PurrEquals"/> (two nulls equal, one null not), arrays, lists,
    /// dictionaries, hash sets and nullables item by item with their own PurrEquality, engine
    /// objects and other reference-only objects by reference, and everything else by
    /// <see cref="EqualityComparer{T}.Default"/>.
    /// </summary>
    public static class PurrEquality<T>
    {
        private static Func<T, T, bool> _equals;

        public static bool Equals(T a, T b) => (_equals ??= PurrEqualityBuilder.Build<T>())(a, b);

        /// <summary>Replaces the comparison for <typeparamref name="T"/>.</summary>
        public static void Register(Func<T, T, bool> equals)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
        }

        internal static void Reset() => _equals = PurrEqualityBuilder.Build<T>();
    }

    public static class PurrEquality
    {
        /// <summary>Makes <see cref="PurrEquality{T}"/> use the type's own equality (<see cref="IPurrEquatable{T}"/> when it has it).</summary>
        public static void Override<T>() => PurrEquality<T>.Reset();

        public static bool AreEqual<T>(T a, T b) => PurrEquality<T>.Equals(a, b);
    }

    internal static class PurrEqualityBuilder
    {
        private const BindingFlags ALL_STATIC = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static Func<T, T, bool> Build<T>()
        {
            var type = typeof(T);
            MethodInfo method = null;
            if (typeof(IPurrEquatable<T>).IsAssignableFrom(type))
            {
                method = (type.IsValueType ? Get(nameof(PurrEquatableStruct)) : Get(nameof(PurrEquatableClass))).MakeGenericMethod(type);
            }
            else if (Nullable.GetUnderlyingType(type) is Type underlying)
            {
                method = Get(nameof(NullableEquals)).MakeGenericMethod(underlying);
            }
            else if (type.IsArray && type.GetArrayRank() == 1 && type == type.GetElementType().MakeArrayType())
            {
                method = Get(nameof(ArrayEquals)).MakeGenericMethod(type.GetElementType());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                method = Get(nameof(ListEquals)).MakeGenericMethod(type.GetGenericArguments());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                method = Get(nameof(DictionaryEquals)).MakeGenericMethod(type.GetGenericArguments());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                method = Get(nameof(HashSetEquals)).MakeGenericMethod(type.GetGenericArguments());
            }
            else if (!type.IsValueType && type != typeof(string) && TypeKinds.IsReferenceOnly(type))
            {
                return (a, b) => ReferenceEquals(a, b);
            }
            if (method != null)
                return (Func<T, T, bool>)method.CreateDelegate(typeof(Func<T, T, bool>));
            var comparer = EqualityComparer<T>.Default;
            return comparer.Equals;
        }

        private static MethodInfo Get(string name) => typeof(PurrEqualityBuilder).GetMethod(name, ALL_STATIC);

        private static bool PurrEquatableStruct<T>(T a, T b) where T : struct, IPurrEquatable<T> => a.PurrEquals(b);

        private static bool PurrEquatableClass<T>(T a, T b) where T : class, IPurrEquatable<T>
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.PurrEquals(b);
        }

        private static bool NullableEquals<T>(T? a, T? b) where T : struct
        {
            if (a.HasValue != b.HasValue) return false;
            return !a.HasValue || PurrEquality<T>.Equals(a.Value, b.Value);
        }

        private static bool ArrayEquals<T>(T[] a, T[] b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (!PurrEquality<T>.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }

        private static bool ListEquals<T>(List<T> a, List<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (!PurrEquality<T>.Equals(a[i], b[i]))
                    return false;
            }
            return true;
        }

        private static bool DictionaryEquals<TKey, TValue>(Dictionary<TKey, TValue> a, Dictionary<TKey, TValue> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Count != b.Count) return false;
            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out var other) || !PurrEquality<TValue>.Equals(pair.Value, other))
                    return false;
            }
            return true;
        }

        private static bool HashSetEquals<T>(HashSet<T> a, HashSet<T> b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a == null || b == null || a.Count != b.Count) return false;
            return a.SetEquals(b);
        }
    }

    /// <summary>Field-by-field equality of two objects of the same runtime type.</summary>
    internal static class FieldEquality
    {
        private const int MAX_DEPTH = 64;
        [ThreadStatic] private static int _depth;
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, (FieldInfo field, BoxedPacker packer)[]> _fields =
            new System.Collections.Concurrent.ConcurrentDictionary<Type, (FieldInfo, BoxedPacker)[]>();

        public static bool AreEqual(object a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            var type = a.GetType();
            if (type != b.GetType()) return false;
            if (_depth >= MAX_DEPTH)
                return false;
            _depth++;
            try
            {
                foreach (var (field, packer) in _fields.GetOrAdd(type, Collect))
                {
                    if (!packer.AreEqual(field.GetValue(a), field.GetValue(b)))
                        return false;
                }
                return true;
            }
            finally
            {
                _depth--;
            }
        }

        private static (FieldInfo, BoxedPacker)[] Collect(Type type)
        {
            var result = new List<(FieldInfo, BoxedPacker)>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // Engine and framework base classes hold no game state worth comparing.
                var ns = t.Namespace ?? string.Empty;
                if (ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal) || ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal))
                    break;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsPointer || f.FieldType.IsByRefLike)
                        continue;
                    result.Add((f, BoxedPacker.For(f.FieldType)));
                }
            }
            return result.ToArray();
        }
    }
}
