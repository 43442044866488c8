// Stands in for PurrNet's Packer<T> / Packer: the per-type writer and reader table, with defaults for types nobody registered.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace PurrNet.Packing
{
    public delegate void WriteFunc<T>(BitPacker packer, T value);
    public delegate void ReadFunc<T>(BitPacker packer, ref T value);
    public delegate bool DeltaWriteFunc<T>(BitPacker packer, T oldValue, T newValue);
    public delegate void DeltaReadFunc<T>(BitPacker packer, T oldValue, ref T value);

    /// <summary>
    /// Writer and reader for <typeparamref name="T"/>. A registered writer/reader (from a
    /// <see cref="RegisterPackersAttribute"/> method) wins; otherwise a default is chosen by
    /// <see cref="DefaultPackers"/>: primitives, strings, enums, arrays, lists, dictionaries,
    /// hash sets, nullables, ids, Unity value types, references to engine objects and network
    /// identities, interfaces and abstract classes (with the runtime type), and any other struct
    /// or class field by field.
    /// </summary>
    public static class Packer<T>
    {
        private static WriteFunc<T> _writer;
        private static ReadFunc<T> _reader;
        private static WriteFunc<T> _exactWriter;
        private static ReadFunc<T> _exactReader;

        public static void RegisterWriter(WriteFunc<T> writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            _writer = writer;
            _exactWriter = writer;
            PackerRegistry.NoteRegistered(typeof(T));
        }

        public static void RegisterReader(ReadFunc<T> reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            _reader = reader;
            _exactReader = reader;
            PackerRegistry.NoteRegistered(typeof(T));
        }

        /// <summary>True when a writer was registered for this exact type (not a default).</summary>
        public static bool hasRegisteredWriter => PackerRegistry.IsRegistered(typeof(T)) && _writer != null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(BitPacker packer, T value)
        {
            PackerRegistry.EnsureInitialized();
            (_writer ?? ResolveWriter())(packer, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker packer, ref T value)
        {
            PackerRegistry.EnsureInitialized();
            (_reader ?? ResolveReader())(packer, ref value);
        }

        public static T Read(BitPacker packer)
        {
            T value = default;
            Read(packer, ref value);
            return value;
        }

        /// <summary>
        /// Writes <paramref name="value"/> as exactly <typeparamref name="T"/>: no runtime type goes
        /// on the wire, and only what <typeparamref name="T"/> declares is written.
        /// </summary>
        public static void WriteAsExactType(BitPacker packer, T value)
        {
            PackerRegistry.EnsureInitialized();
            if (_exactWriter == null) ResolveWriter();
            _exactWriter(packer, value);
        }

        /// <summary>Reads what <see cref="WriteAsExactType"/> wrote, into <paramref name="value"/>'s instance when it has one.</summary>
        public static void ReadAsExactType(BitPacker packer, ref T value)
        {
            PackerRegistry.EnsureInitialized();
            if (_exactReader == null) ResolveReader();
            _exactReader(packer, ref value);
        }

        private static WriteFunc<T> ResolveWriter()
        {
            var (writer, exact) = DefaultPackers.ResolveWriter<T>();
            _exactWriter ??= exact;
            _writer ??= writer;
            return _writer;
        }

        private static ReadFunc<T> ResolveReader()
        {
            var (reader, exact) = DefaultPackers.ResolveReader<T>();
            _exactReader ??= exact;
            _reader ??= reader;
            return _reader;
        }
    }

    /// <summary>Non-generic entry points: generic shortcuts, boxed values of a known type, and self-describing values.</summary>
    public static class Packer
    {
        public static void Write<T>(BitPacker packer, T value) => Packer<T>.Write(packer, value);

        public static void Read<T>(BitPacker packer, ref T value) => Packer<T>.Read(packer, ref value);

        public static T Read<T>(BitPacker packer) => Packer<T>.Read(packer);

        /// <summary>Writes a boxed value with the packer of <paramref name="type"/>.</summary>
        public static void Write(BitPacker packer, Type type, object value) => BoxedPacker.For(type).Write(packer, value);

        /// <summary>Reads a value of <paramref name="type"/> and returns it boxed.</summary>
        public static object Read(BitPacker packer, Type type) => BoxedPacker.For(type).Read(packer);

        /// <summary>Writes <paramref name="value"/> together with its runtime type, so <see cref="ReadGeneric(BitPacker)"/> needs no type.</summary>
        public static void WriteGeneric(BitPacker packer, object value)
        {
            if (!packer.WriteIsNull(value))
                return;
            var type = value.GetType();
            TypePacking.WriteType(packer, type);
            BoxedPacker.For(type).WriteExact(packer, value);
        }

        /// <summary>Reads what <see cref="WriteGeneric(BitPacker, object)"/> wrote.</summary>
        public static object ReadGeneric(BitPacker packer)
        {
            object value = null;
            if (!packer.ReadNullFlag(ref value))
                return value;
            var type = TypePacking.ReadType(packer);
            return BoxedPacker.For(type).ReadExact(packer, null);
        }

        /// <summary>Writes a value of static type <paramref name="type"/> without its runtime type (same as the generic writer).</summary>
        public static void WriteGeneric(BitPacker packer, Type type, object value) => Write(packer, type, value);

        public static object ReadGeneric(BitPacker packer, Type type) => Read(packer, type);

        /// <summary>A copy that does not share mutable state with <paramref name="value"/> (see <see cref="PurrCopy{T}"/>).</summary>
        public static T Copy<T>(T value) => PurrCopy<T>.Duplicate(value);

        public static T Copy<T>(in T value) => PurrCopy<T>.Duplicate(value);

        public static T Copy<T>(ref T value, bool unused = false) => PurrCopy<T>.Duplicate(value);
    }

    /// <summary>Facts about <typeparamref name="T"/> used by the null flags.</summary>
    internal static class NullInfo<T>
    {
        public static readonly bool canBeNull = default(T) == null;

        private static Func<T> _factory;

        /// <summary>A fresh instance to read into; default when the type cannot be made (interface, abstract).</summary>
        public static T CreateInstance()
        {
            _factory ??= BuildFactory();
            return _factory();
        }

        private static Func<T> BuildFactory()
        {
            var type = typeof(T);
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return () => (T)Activator.CreateInstance(underlying);
            if (type.IsInterface || type.IsAbstract || type.IsArray || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type))
                return () => default;
            if (type.ContainsGenericParameters)
                return () => default;
            var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
                return () => (T)ctor.Invoke(null);
            return () => (T)RuntimeHelpers.GetUninitializedObject(type);
        }
    }

    /// <summary>Packs boxed values through <see cref="Packer{T}"/> for a type known only at run time.</summary>
    internal abstract class BoxedPacker
    {
        private static readonly ConcurrentDictionary<Type, BoxedPacker> _cache = new ConcurrentDictionary<Type, BoxedPacker>();

        public static BoxedPacker For(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return _cache.GetOrAdd(type, t => (BoxedPacker)Activator.CreateInstance(typeof(BoxedPacker<>).MakeGenericType(t)));
        }

        public abstract void Write(BitPacker packer, object value);
        public abstract object Read(BitPacker packer);
        public abstract void WriteExact(BitPacker packer, object value);
        public abstract object ReadExact(BitPacker packer, object into);
        public abstract bool DeltaWrite(BitPacker packer, object oldValue, object newValue);
        public abstract object DeltaRead(BitPacker packer, object oldValue);
        public abstract bool AreEqual(object a, object b);
        public abstract object Copy(object value);
    }

    internal sealed class BoxedPacker<T> : BoxedPacker
    {
        public override void Write(BitPacker packer, object value) => Packer<T>.Write(packer, (T)value);

        public override object Read(BitPacker packer)
        {
            T value = default;
            Packer<T>.Read(packer, ref value);
            return value;
        }

        public override void WriteExact(BitPacker packer, object value) => Packer<T>.WriteAsExactType(packer, (T)value);

        public override object ReadExact(BitPacker packer, object into)
        {
            T value = into is T t ? t : default;
            Packer<T>.ReadAsExactType(packer, ref value);
            return value;
        }

        public override bool DeltaWrite(BitPacker packer, object oldValue, object newValue) =>
            DeltaPacker<T>.Write(packer, oldValue is T o ? o : default, (T)newValue);

        public override object DeltaRead(BitPacker packer, object oldValue)
        {
            T value = default;
            DeltaPacker<T>.Read(packer, oldValue is T o ? o : default, ref value);
            return value;
        }

        public override bool AreEqual(object a, object b) => PurrEquality<T>.Equals(a is T x ? x : default, b is T y ? y : default);

        public override object Copy(object value) => PurrCopy<T>.Duplicate(value is T v ? v : default);
    }
}
