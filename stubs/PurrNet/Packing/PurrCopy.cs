// Stands in for PurrNet's PurrCopy<T> / PurrCopy: copies that share no mutable state with the original.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PurrNet.Packing
{
    /// <summary>
    /// Copies a value of <typeparamref name="T"/>: a registered copier if any, else
    /// <see cref="IDuplicate{T}.Duplicate"/>, new arrays, lists, dictionaries and hash sets whose
    /// items are copied in turn, the value itself for strings, plain structs and reference-only
    /// objects (engine objects, delegates), and for any other class a new instance read back from
    /// its packed form.
    /// </summary>
    public static class PurrCopy<T>
    {
        private static Func<T, T> _copy;

        public static T Duplicate(T value) => (_copy ??= PurrCopyBuilder.Build<T>())(value);

        public static T Duplicate(ref T value) => Duplicate(value);

        /// <summary>Replaces the copier for <typeparamref name="T"/>.</summary>
        public static void Register(Func<T, T> copy)
        {
            _copy = copy ?? throw new ArgumentNullException(nameof(copy));
        }

        internal static void Reset() => _copy = PurrCopyBuilder.Build<T>();
    }

    public static class PurrCopy
    {
        /// <summary>Makes <see cref="PurrCopy{T}"/> use the type's own copy (<see cref="IDuplicate{T}"/> when it has it).</summary>
        public static void Override<T>() => PurrCopy<T>.Reset();

        public static T Copy<T>(T value) => PurrCopy<T>.Duplicate(value);
    }

    internal static class PurrCopyBuilder
    {
        private const BindingFlags ALL_STATIC = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static Func<T, T> Build<T>()
        {
            var type = typeof(T);
            MethodInfo method = null;
            if (typeof(IDuplicate<T>).IsAssignableFrom(type))
                method = (type.IsValueType ? Get(nameof(DuplicateStruct)) : Get(nameof(DuplicateClass))).MakeGenericMethod(type);
            else if (Nullable.GetUnderlyingType(type) is Type underlying)
                method = Get(nameof(CopyNullable)).MakeGenericMethod(underlying);
            else if (type.IsValueType || type == typeof(string) || type == typeof(Type))
                return Same;
            else if (type.IsArray && type.GetArrayRank() == 1 && type == type.GetElementType().MakeArrayType())
                method = Get(nameof(CopyArray)).MakeGenericMethod(type.GetElementType());
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                method = Get(nameof(CopyList)).MakeGenericMethod(type.GetGenericArguments());
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                method = Get(nameof(CopyDictionary)).MakeGenericMethod(type.GetGenericArguments());
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
                method = Get(nameof(CopyHashSet)).MakeGenericMethod(type.GetGenericArguments());
            else if (TypeKinds.IsReferenceOnly(type) || TypeKinds.IsNetworkIdentity(type))
                return Same;
            else
                return CopyThroughPacker;
            return (Func<T, T>)method.CreateDelegate(typeof(Func<T, T>));
        }

        private static MethodInfo Get(string name) => typeof(PurrCopyBuilder).GetMethod(name, ALL_STATIC);

        private static T Same<T>(T value) => value;

        private static T CopyThroughPacker<T>(T value)
        {
            if (value == null)
                return value;
            // The runtime type is kept: an abstract or interface T packs it with the value.
            var packer = BitPackerPool.Get();
            try
            {
                Packer<T>.Write(packer, value);
                packer.ResetPosition();
                T copy = default;
                Packer<T>.Read(packer, ref copy);
                return copy;
            }
            finally
            {
                packer.Dispose();
            }
        }

        private static T DuplicateStruct<T>(T value) where T : struct, IDuplicate<T> => value.Duplicate();

        private static T DuplicateClass<T>(T value) where T : class, IDuplicate<T> => value?.Duplicate();

        private static T? CopyNullable<T>(T? value) where T : struct => value.HasValue ? PurrCopy<T>.Duplicate(value.Value) : (T?)null;

        private static T[] CopyArray<T>(T[] value)
        {
            if (value == null) return null;
            var copy = new T[value.Length];
            for (int i = 0; i < value.Length; i++)
                copy[i] = PurrCopy<T>.Duplicate(value[i]);
            return copy;
        }

        private static List<T> CopyList<T>(List<T> value)
        {
            if (value == null) return null;
            var copy = new List<T>(value.Count);
            foreach (var item in value)
                copy.Add(PurrCopy<T>.Duplicate(item));
            return copy;
        }

        private static Dictionary<TKey, TValue> CopyDictionary<TKey, TValue>(Dictionary<TKey, TValue> value)
        {
            if (value == null) return null;
            var copy = new Dictionary<TKey, TValue>(value.Count, value.Comparer);
            foreach (var pair in value)
                copy[PurrCopy<TKey>.Duplicate(pair.Key)] = PurrCopy<TValue>.Duplicate(pair.Value);
            return copy;
        }

        private static HashSet<T> CopyHashSet<T>(HashSet<T> value)
        {
            if (value == null) return null;
            var copy = new HashSet<T>(value.Comparer);
            foreach (var item in value)
                copy.Add(PurrCopy<T>.Duplicate(item));
            return copy;
        }
    }
}
