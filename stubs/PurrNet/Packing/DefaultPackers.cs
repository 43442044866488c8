// Stands in for the packers PurrNet provides without registration: built-in types, collections, references, and field-by-field packing of everything else.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PurrNet.Packing
{
    /// <summary>Chooses the default writer and reader of a type that nobody registered.</summary>
    public static class DefaultPackers
    {
        private const BindingFlags ALL_STATIC = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        internal static (WriteFunc<T> writer, WriteFunc<T> exact) ResolveWriter<T>()
        {
            var r = Resolved<T>.Get();
            return (r.writer, r.exactWriter);
        }

        internal static (ReadFunc<T> reader, ReadFunc<T> exact) ResolveReader<T>()
        {
            var r = Resolved<T>.Get();
            return (r.reader, r.exactReader);
        }

        private sealed class Resolved<T>
        {
            public WriteFunc<T> writer, exactWriter;
            public ReadFunc<T> reader, exactReader;

            private static Resolved<T> _instance;

            public static Resolved<T> Get() => _instance ??= Build();

            private static Resolved<T> Build()
            {
                var r = new Resolved<T>();
                var type = typeof(T);

                if (BuiltInPackers.TryGet(type, out var w, out var rd))
                {
                    r.writer = r.exactWriter = (WriteFunc<T>)w;
                    r.reader = r.exactReader = (ReadFunc<T>)rd;
                    return r;
                }

                Type helper = null;
                string writeName = null, readName = null;
                Type[] args = null;

                if (type.IsEnum)
                {
                    helper = typeof(EnumPacker<,>).MakeGenericType(type, Enum.GetUnderlyingType(type));
                    writeName = "Write"; readName = "Read";
                }
                else if (Nullable.GetUnderlyingType(type) is Type underlying)
                {
                    helper = typeof(CollectionPackers); writeName = "WriteNullable"; readName = "ReadNullable"; args = new[] { underlying };
                }
                else if (type.IsArray)
                {
                    if (type.GetArrayRank() != 1 || type != type.GetElementType().MakeArrayType())
                        throw new NotSupportedException($"Packing multi-dimensional array {type} is not supported.");
                    helper = typeof(CollectionPackers); writeName = "WriteArray"; readName = "ReadArray"; args = new[] { type.GetElementType() };
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    helper = typeof(CollectionPackers); writeName = "WriteList"; readName = "ReadList"; args = type.GetGenericArguments();
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    helper = typeof(CollectionPackers); writeName = "WriteDictionary"; readName = "ReadDictionary"; args = type.GetGenericArguments();
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>))
                {
                    helper = typeof(CollectionPackers); writeName = "WriteHashSet"; readName = "ReadHashSet"; args = type.GetGenericArguments();
                }
                else if (TypeKinds.IsNetworkIdentity(type))
                {
                    r.writer = r.exactWriter = ReferencePackers.WriteIdentity;
                    r.reader = r.exactReader = ReferencePackers.ReadIdentity;
                    return r;
                }
                else if (TypeKinds.IsReferenceOnly(type))
                {
                    r.writer = r.exactWriter = ReferencePackers.WriteReference;
                    r.reader = r.exactReader = ReferencePackers.ReadReference;
                    return r;
                }
                else if (type.IsInterface || type.IsAbstract || type == typeof(object))
                {
                    r.writer = PolymorphicPacker<T>.Write;
                    r.reader = PolymorphicPacker<T>.Read;
                    if (type.IsInterface)
                    {
                        r.exactWriter = r.writer;
                        r.exactReader = r.reader;
                    }
                    else
                    {
                        r.exactWriter = FieldPacker<T>.Write;
                        r.exactReader = FieldPacker<T>.Read;
                    }
                    return r;
                }
                else if (type.IsPointer || type.IsByRef || type.IsByRefLike || type.ContainsGenericParameters)
                {
                    throw new NotSupportedException($"Cannot pack {type}.");
                }
                else
                {
                    r.writer = r.exactWriter = FieldPacker<T>.Write;
                    r.reader = r.exactReader = FieldPacker<T>.Read;
                    return r;
                }

                var wm = helper.GetMethod(writeName, ALL_STATIC);
                var rm = helper.GetMethod(readName, ALL_STATIC);
                if (args != null)
                {
                    wm = wm.MakeGenericMethod(args);
                    rm = rm.MakeGenericMethod(args);
                }
                r.writer = r.exactWriter = (WriteFunc<T>)wm.CreateDelegate(typeof(WriteFunc<T>));
                r.reader = r.exactReader = (ReadFunc<T>)rm.CreateDelegate(typeof(ReadFunc<T>));
                return r;
            }
        }
    }

    /// <summary>Sorts types into the kinds the default packers, equality and copy treat differently.</summary>
    internal static class TypeKinds
    {
        private static readonly Dictionary<Type, bool> _unityObject = new Dictionary<Type, bool>();
        private static readonly Dictionary<Type, bool> _identity = new Dictionary<Type, bool>();

        /// <summary>Derives from UnityEngine.Object (matched by name, so packing does not depend on the engine stand-in).</summary>
        public static bool IsUnityObject(Type type) => HasBase(type, "UnityEngine.Object", _unityObject);

        /// <summary>Derives from PurrNet.NetworkIdentity (matched by name).</summary>
        public static bool IsNetworkIdentity(Type type) => HasBase(type, "PurrNet.NetworkIdentity", _identity);

        /// <summary>Types whose instances cannot be rebuilt from data, only referred to.</summary>
        public static bool IsReferenceOnly(Type type)
        {
            if (type == typeof(Type) || type.IsValueType)
                return false;
            return IsUnityObject(type)
                || typeof(Delegate).IsAssignableFrom(type)
                || typeof(MemberInfo).IsAssignableFrom(type)
                || typeof(Assembly).IsAssignableFrom(type)
                || typeof(Module).IsAssignableFrom(type)
                || typeof(MarshalByRefObject).IsAssignableFrom(type)
                || typeof(Task).IsAssignableFrom(type)
                || typeof(System.Threading.CancellationTokenSource).IsAssignableFrom(type)
                || typeof(System.Threading.Thread).IsAssignableFrom(type)
                || typeof(System.Runtime.InteropServices.SafeHandle).IsAssignableFrom(type);
        }

        private static bool HasBase(Type type, string fullName, Dictionary<Type, bool> cache)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var known))
                    return known;
            }
            bool result = false;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == fullName)
                {
                    result = true;
                    break;
                }
            }
            lock (cache)
                cache[type] = result;
            return result;
        }
    }

    /// <summary>Enums go as their underlying integer type.</summary>
    internal static class EnumPacker<TEnum, TUnderlying> where TEnum : struct where TUnderlying : struct
    {
        public static void Write(BitPacker packer, TEnum value) => Packer<TUnderlying>.Write(packer, Unsafe.As<TEnum, TUnderlying>(ref value));

        public static void Read(BitPacker packer, ref TEnum value)
        {
            TUnderlying raw = default;
            Packer<TUnderlying>.Read(packer, ref raw);
            value = Unsafe.As<TUnderlying, TEnum>(ref raw);
        }
    }

    /// <summary>
    /// Arrays, lists, dictionaries, hash sets and nullables: a null flag, a count, then the items
    /// with their own packers. Reading always builds a new collection.
    /// </summary>
    internal static class CollectionPackers
    {
        private static class MinBits<T>
        {
            // Every item takes at least one bit, except structs with no fields.
            public static readonly int value = typeof(T).IsValueType && !typeof(T).IsPrimitive && !typeof(T).IsEnum
                && typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length == 0 ? 0 : 1;
        }

        private static int ReadCount<T>(BitPacker packer, int perItem = 1)
        {
            uint count = 0;
            PackUIntegers.Read(packer, ref count);
            if (count > int.MaxValue)
                throw new InvalidDataException($"BitPacker: collection count {count} is too large.");
            packer.EnsureCountFits(count, MinBits<T>.value * perItem);
            return (int)count;
        }

        public static void WriteArray<T>(BitPacker packer, T[] value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, (uint)value.Length);
            for (int i = 0; i < value.Length; i++)
                Packer<T>.Write(packer, value[i]);
        }

        public static void ReadArray<T>(BitPacker packer, ref T[] value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            int count = ReadCount<T>(packer);
            var result = new T[count];
            for (int i = 0; i < count; i++)
                Packer<T>.Read(packer, ref result[i]);
            value = result;
        }

        public static void WriteList<T>(BitPacker packer, List<T> value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, (uint)value.Count);
            for (int i = 0; i < value.Count; i++)
                Packer<T>.Write(packer, value[i]);
        }

        public static void ReadList<T>(BitPacker packer, ref List<T> value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            int count = ReadCount<T>(packer);
            var result = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                T item = default;
                Packer<T>.Read(packer, ref item);
                result.Add(item);
            }
            value = result;
        }

        public static void WriteHashSet<T>(BitPacker packer, HashSet<T> value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, (uint)value.Count);
            foreach (var item in value)
                Packer<T>.Write(packer, item);
        }

        public static void ReadHashSet<T>(BitPacker packer, ref HashSet<T> value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            int count = ReadCount<T>(packer);
            var result = new HashSet<T>();
            for (int i = 0; i < count; i++)
            {
                T item = default;
                Packer<T>.Read(packer, ref item);
                result.Add(item);
            }
            value = result;
        }

        public static void WriteDictionary<TKey, TValue>(BitPacker packer, Dictionary<TKey, TValue> value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, (uint)value.Count);
            foreach (var pair in value)
            {
                Packer<TKey>.Write(packer, pair.Key);
                Packer<TValue>.Write(packer, pair.Value);
            }
        }

        public static void ReadDictionary<TKey, TValue>(BitPacker packer, ref Dictionary<TKey, TValue> value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            int count = ReadCount<TKey>(packer);
            var result = new Dictionary<TKey, TValue>(count);
            for (int i = 0; i < count; i++)
            {
                TKey key = default;
                TValue item = default;
                Packer<TKey>.Read(packer, ref key);
                Packer<TValue>.Read(packer, ref item);
                result[key] = item;
            }
            value = result;
        }

        public static void WriteNullable<T>(BitPacker packer, T? value) where T : struct
        {
            if (!packer.WriteIsNull(value))
                return;
            Packer<T>.Write(packer, value.Value);
        }

        public static void ReadNullable<T>(BitPacker packer, ref T? value) where T : struct
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            T inner = default;
            Packer<T>.Read(packer, ref inner);
            value = inner;
        }
    }

    /// <summary>
    /// Interfaces, abstract classes and <see cref="object"/>: the runtime type goes first, then the
    /// value with that type's own packer.
    /// </summary>
    internal static class PolymorphicPacker<T>
    {
        public static void Write(BitPacker packer, T value)
        {
            if (!packer.WriteIsNull(value))
                return;
            var type = value.GetType();
            TypePacking.WriteType(packer, type);
            BoxedPacker.For(type).WriteExact(packer, value);
        }

        public static void Read(BitPacker packer, ref T value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            var type = TypePacking.ReadType(packer);
            if (!typeof(T).IsAssignableFrom(type))
                throw new InvalidDataException($"BitPacker: {type} on the wire is not a {typeof(T)}.");
            object into = value != null && value.GetType() == type ? (object)value : null;
            value = (T)BoxedPacker.For(type).ReadExact(packer, into);
        }
    }

    /// <summary>
    /// Any other struct or class: a null flag for classes, then every instance field (public or
    /// not, inherited ones first, in declaration order) with its own packer. Reading a class fills
    /// the instance it is given, or a new one.
    /// </summary>
    internal static class FieldPacker<T>
    {
        private const int MAX_DEPTH = 64;

        [ThreadStatic] private static int _depth;

        private static FieldInfo[] _fields;
        private static BoxedPacker[] _packers;

        private static void Init()
        {
            if (_fields != null)
                return;
            var chain = new List<Type>();
            for (var t = typeof(T); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            foreach (var t in chain)
            {
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.FieldType.IsPointer && !f.FieldType.IsByRefLike)
                    .OrderBy(f => f.MetadataToken));
            }
            _packers = fields.Select(f => BoxedPacker.For(f.FieldType)).ToArray();
            _fields = fields.ToArray();
        }

        private static void Enter()
        {
            if (++_depth > MAX_DEPTH)
            {
                _depth = 0;
                throw new InvalidOperationException($"Packing {typeof(T)} nests deeper than {MAX_DEPTH} levels; the object graph probably has a cycle.");
            }
        }

        public static void Write(BitPacker packer, T value)
        {
            if (!packer.WriteIsNull(value))
                return;
            Init();
            Enter();
            try
            {
                object boxed = value;
                for (int i = 0; i < _fields.Length; i++)
                    _packers[i].Write(packer, _fields[i].GetValue(boxed));
            }
            finally
            {
                _depth--;
            }
        }

        public static void Read(BitPacker packer, ref T value)
        {
            if (!packer.ReadIsNull(ref value))
                return;
            if (value == null)
                throw new InvalidOperationException($"Cannot make an instance of {typeof(T)} to read into.");
            Init();
            Enter();
            try
            {
                object boxed = value;
                for (int i = 0; i < _fields.Length; i++)
                    _fields[i].SetValue(boxed, _packers[i].Read(packer));
                value = (T)boxed;
            }
            finally
            {
                _depth--;
            }
        }
    }

    /// <summary>Types on the wire: a registered hash (see <see cref="NetworkRegister"/>) or the assembly-qualified name.</summary>
    internal static class TypePacking
    {
        public static void WriteType(BitPacker packer, Type type)
        {
            if (NetworkRegister.TryGetHash(type, out var hash))
            {
                packer.WriteBit(true);
                packer.WriteBits(hash, 32);
                return;
            }
            packer.WriteBit(false);
            Packer<string>.Write(packer, type.AssemblyQualifiedName);
        }

        public static Type ReadType(BitPacker packer)
        {
            if (packer.ReadBit())
            {
                uint hash = (uint)packer.ReadBits(32);
                if (NetworkRegister.TryGetType(hash, out var registered))
                    return registered;
                throw new InvalidDataException($"BitPacker: no type is registered with hash {hash}.");
            }
            string name = null;
            Packer<string>.Read(packer, ref name);
            return ResolveName(name) ?? throw new InvalidDataException($"BitPacker: unknown type '{name}'.");
        }

        private static readonly Dictionary<string, Type> _byName = new Dictionary<string, Type>();

        internal static Type ResolveName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (_byName)
            {
                if (_byName.TryGetValue(name, out var cached))
                    return cached;
            }
            var type = Type.GetType(name, false);
            if (type == null)
            {
                // The assembly may be loaded without being resolvable by name: search by full name.
                int comma = name.IndexOf(", ", StringComparison.Ordinal);
                // Generic type names hold commas inside brackets; take the part before the assembly name.
                int depth = 0;
                for (int i = 0; i < name.Length; i++)
                {
                    if (name[i] == '[') depth++;
                    else if (name[i] == ']') depth--;
                    else if (name[i] == ',' && depth == 0) { comma = i; break; }
                }
                var fullName = comma > 0 ? name.Substring(0, comma) : name;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = asm.GetType(fullName, false);
                    if (type != null)
                        break;
                }
            }
            if (type != null)
            {
                lock (_byName)
                    _byName[name] = type;
            }
            return type;
        }
    }
}
