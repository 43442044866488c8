// Stands in for PurrNet's DeltaPacker<T> and NativeDeltaPacker<T>: writing a value against an older one.
using System;
using System.Runtime.CompilerServices;

namespace PurrNet.Packing
{
    /// <summary>
    /// Delta packing: <see cref="Write"/> writes <c>newValue</c> relative to <c>oldValue</c> and
    /// returns whether it changed; <see cref="Read"/> needs the same old value. Registered delta
    /// functions (the generated ones) win; the default writes one bit, 0 when the values are equal
    /// by <see cref="PurrEquality{T}"/> (the reader then gets a copy of the old value), or 1 and the
    /// whole new value.
    /// </summary>
    public static class DeltaPacker<T>
    {
        private static DeltaWriteFunc<T> _writer;
        private static DeltaReadFunc<T> _reader;

        public static void RegisterWriter(DeltaWriteFunc<T> writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public static void RegisterReader(DeltaReadFunc<T> reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Write(BitPacker packer, T oldValue, T newValue)
        {
            PackerRegistry.EnsureInitialized();
            return _writer != null ? _writer(packer, oldValue, newValue) : DefaultWrite(packer, oldValue, newValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(BitPacker packer, T oldValue, ref T value)
        {
            PackerRegistry.EnsureInitialized();
            if (_reader != null)
                _reader(packer, oldValue, ref value);
            else
                DefaultRead(packer, oldValue, ref value);
        }

        /// <summary>Same as <see cref="Write"/>; the name the generated serializers call.</summary>
        public static bool WriteFunc(BitPacker packer, T oldValue, T newValue) => Write(packer, oldValue, newValue);

        /// <summary>Same as <see cref="Read"/>; the name the generated serializers call.</summary>
        public static void ReadFunc(BitPacker packer, T oldValue, ref T value) => Read(packer, oldValue, ref value);

        internal static bool DefaultWrite(BitPacker packer, T oldValue, T newValue)
        {
            if (PurrEquality<T>.Equals(oldValue, newValue))
            {
                packer.WriteBit(false);
                return false;
            }
            packer.WriteBit(true);
            Packer<T>.Write(packer, newValue);
            return true;
        }

        internal static void DefaultRead(BitPacker packer, T oldValue, ref T value)
        {
            if (packer.ReadBit())
            {
                T fresh = default;
                Packer<T>.Read(packer, ref fresh);
                value = fresh;
            }
            else
            {
                value = PurrCopy<T>.Duplicate(oldValue);
            }
        }
    }

    /// <summary>
    /// The delta packer used for values kept in unmanaged state. It has its own registrations; a
    /// type with none uses <see cref="DeltaPacker{T}"/>.
    /// </summary>
    public static class NativeDeltaPacker<T>
    {
        private static DeltaWriteFunc<T> _writer;
        private static DeltaReadFunc<T> _reader;

        public static void RegisterWriter(DeltaWriteFunc<T> writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public static void RegisterReader(DeltaReadFunc<T> reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public static bool Write(BitPacker packer, T oldValue, T newValue)
        {
            PackerRegistry.EnsureInitialized();
            return _writer != null ? _writer(packer, oldValue, newValue) : DeltaPacker<T>.Write(packer, oldValue, newValue);
        }

        public static void Read(BitPacker packer, T oldValue, ref T value)
        {
            PackerRegistry.EnsureInitialized();
            if (_reader != null)
                _reader(packer, oldValue, ref value);
            else
                DeltaPacker<T>.Read(packer, oldValue, ref value);
        }

        public static bool WriteFunc(BitPacker packer, T oldValue, T newValue) => Write(packer, oldValue, newValue);

        public static void ReadFunc(BitPacker packer, T oldValue, ref T value) => Read(packer, oldValue, ref value);
    }
}
