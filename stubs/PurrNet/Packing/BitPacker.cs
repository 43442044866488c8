// Stands in for PurrNet's BitPacker and its pool: a growable bit buffer that packers write to and read from.
using System;
using System.Collections.Generic;
using System.IO;

namespace PurrNet.Packing
{
    /// <summary>
    /// A growable buffer addressed in bits, least significant bit first within each byte.
    /// One cursor (<see cref="positionInBits"/>) serves both writing and reading. Writing moves the
    /// end of the data (<see cref="lengthInBits"/>) to the cursor, so rewinding and writing again
    /// truncates; reading never goes past the end (it throws <see cref="EndOfStreamException"/>).
    /// To read back what was written, call <see cref="ResetPosition"/>.
    /// </summary>
    public sealed class BitPacker : IDisposable
    {
        private byte[] _buffer;
        private int _positionInBits;
        private int _lengthInBits;

        internal bool pooled;
        internal bool inPool;

        public BitPacker(int initialSizeInBytes = 1024)
        {
            _buffer = new byte[Math.Max(8, initialSizeInBytes)];
        }

        /// <summary>A packer holding a copy of <paramref name="data"/>, positioned at its start for reading.</summary>
        public BitPacker(ReadOnlySpan<byte> data) : this(data.Length)
        {
            data.CopyTo(_buffer);
            _lengthInBits = data.Length * 8;
        }

        public static BitPacker FromBytes(ReadOnlySpan<byte> data) => new BitPacker(data);

        /// <summary>Cursor in bits. Setting it past the end extends the data with zero bits.</summary>
        public int positionInBits
        {
            get => _positionInBits;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                if (value > _lengthInBits)
                {
                    EnsureCapacityBits(value);
                    ClearBits(_lengthInBits, value - _lengthInBits);
                    _lengthInBits = value;
                }
                _positionInBits = value;
            }
        }

        /// <summary>Cursor in whole bytes (rounded up).</summary>
        public int positionInBytes => (_positionInBits + 7) >> 3;

        /// <summary>End of the data in bits.</summary>
        public int lengthInBits => _lengthInBits;

        /// <summary>End of the data in whole bytes (rounded up).</summary>
        public int length => (_lengthInBits + 7) >> 3;

        /// <summary>Bits between the cursor and the end of the data.</summary>
        public int remainingBits => _lengthInBits - _positionInBits;

        /// <summary>The backing array; only the first <see cref="length"/> bytes are data.</summary>
        public byte[] buffer => _buffer;

        /// <summary>Moves the cursor to the start, keeping the data (to read what was written).</summary>
        public void ResetPosition() => _positionInBits = 0;

        /// <summary>Drops all data and moves the cursor to the start.</summary>
        public void ResetPositionAndClear()
        {
            _positionInBits = 0;
            _lengthInBits = 0;
        }

        public void Clear() => ResetPositionAndClear();

        /// <summary>Replaces the content with a copy of <paramref name="data"/> and moves the cursor to the start.</summary>
        public void Load(ReadOnlySpan<byte> data)
        {
            EnsureCapacityBits(data.Length * 8);
            data.CopyTo(_buffer);
            _lengthInBits = data.Length * 8;
            _positionInBits = 0;
        }

        public void SkipBits(int bits)
        {
            if (bits < 0) throw new ArgumentOutOfRangeException(nameof(bits));
            positionInBits = _positionInBits + bits;
        }

        public void SkipBytes(int bytes) => SkipBits(bytes * 8);

        // ---- raw bits ----

        /// <summary>Writes the low <paramref name="bits"/> bits (0..64) of <paramref name="value"/>.</summary>
        public void WriteBits(ulong value, byte bits)
        {
            if (bits > 64) throw new ArgumentOutOfRangeException(nameof(bits));
            EnsureCapacityBits(_positionInBits + bits);
            int pos = _positionInBits;
            int left = bits;
            while (left > 0)
            {
                int byteIndex = pos >> 3;
                int bitOffset = pos & 7;
                int n = Math.Min(8 - bitOffset, left);
                int lowMask = (1 << n) - 1;
                int mask = lowMask << bitOffset;
                _buffer[byteIndex] = (byte)((_buffer[byteIndex] & ~mask) | (((int)value & lowMask) << bitOffset));
                value >>= n;
                left -= n;
                pos += n;
            }
            _positionInBits = pos;
            _lengthInBits = pos;
        }

        /// <summary>Reads <paramref name="bits"/> bits (0..64) written by <see cref="WriteBits"/>.</summary>
        public ulong ReadBits(byte bits)
        {
            if (bits > 64) throw new ArgumentOutOfRangeException(nameof(bits));
            EnsureReadable(bits);
            ulong result = 0;
            int shift = 0;
            int pos = _positionInBits;
            int left = bits;
            while (left > 0)
            {
                int byteIndex = pos >> 3;
                int bitOffset = pos & 7;
                int n = Math.Min(8 - bitOffset, left);
                ulong part = (ulong)((_buffer[byteIndex] >> bitOffset) & ((1 << n) - 1));
                result |= part << shift;
                shift += n;
                left -= n;
                pos += n;
            }
            _positionInBits = pos;
            return result;
        }

        /// <summary>Writes one bit and returns the value written.</summary>
        public bool WriteBit(bool value)
        {
            WriteBits(value ? 1UL : 0UL, 1);
            return value;
        }

        public bool ReadBit() => ReadBits(1) != 0;

        /// <summary>Reads the bit at <paramref name="bitPosition"/> without moving the cursor.</summary>
        public bool PeekBitAt(int bitPosition)
        {
            if (bitPosition < 0 || bitPosition >= _lengthInBits) throw new ArgumentOutOfRangeException(nameof(bitPosition));
            return (_buffer[bitPosition >> 3] & (1 << (bitPosition & 7))) != 0;
        }

        /// <summary>Overwrites the bit at <paramref name="bitPosition"/> without moving the cursor.</summary>
        public void SetBitAt(int bitPosition, bool value)
        {
            if (bitPosition < 0 || bitPosition >= _lengthInBits) throw new ArgumentOutOfRangeException(nameof(bitPosition));
            int mask = 1 << (bitPosition & 7);
            if (value) _buffer[bitPosition >> 3] |= (byte)mask;
            else _buffer[bitPosition >> 3] &= (byte)~mask;
        }

        /// <summary>
        /// Writes a set bit as a "changed" flag and returns its position, so that
        /// <see cref="ResetFlagAtAndMovePosition"/> can later clear it and drop what followed.
        /// </summary>
        public int AdvanceOneBitAndSet()
        {
            int pos = _positionInBits;
            WriteBits(1, 1);
            return pos;
        }

        /// <summary>
        /// Clears the flag bit at <paramref name="flagPosition"/> and moves the cursor (and the end of
        /// the data) just after it, discarding everything written after the flag.
        /// </summary>
        public void ResetFlagAtAndMovePosition(int flagPosition)
        {
            if (flagPosition < 0 || flagPosition >= _lengthInBits) throw new ArgumentOutOfRangeException(nameof(flagPosition));
            SetBitAt(flagPosition, false);
            _positionInBits = flagPosition + 1;
            _lengthInBits = flagPosition + 1;
        }

        // ---- bytes ----

        public void WriteByte(byte value) => WriteBits(value, 8);

        public byte ReadByte() => (byte)ReadBits(8);

        public void WriteBytes(ReadOnlySpan<byte> bytes)
        {
            if ((_positionInBits & 7) == 0)
            {
                EnsureCapacityBits(_positionInBits + bytes.Length * 8);
                bytes.CopyTo(_buffer.AsSpan(_positionInBits >> 3));
                _positionInBits += bytes.Length * 8;
                _lengthInBits = _positionInBits;
                return;
            }
            for (int i = 0; i < bytes.Length; i++)
                WriteBits(bytes[i], 8);
        }

        public void WriteBytes(byte[] bytes, int offset, int count) => WriteBytes(new ReadOnlySpan<byte>(bytes, offset, count));

        public void ReadBytes(Span<byte> destination)
        {
            EnsureReadable(destination.Length * 8);
            if ((_positionInBits & 7) == 0)
            {
                _buffer.AsSpan(_positionInBits >> 3, destination.Length).CopyTo(destination);
                _positionInBits += destination.Length * 8;
                return;
            }
            for (int i = 0; i < destination.Length; i++)
                destination[i] = (byte)ReadBits(8);
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
            var result = new byte[count];
            ReadBytes(result);
            return result;
        }

        // ---- integers of a given width ----

        public void WriteInteger(long value, byte bits) => WriteBits((ulong)value, bits);

        /// <summary>Reads a two's complement integer of <paramref name="bits"/> bits, sign-extended.</summary>
        public long ReadInteger(byte bits)
        {
            ulong raw = ReadBits(bits);
            if (bits == 0 || bits >= 64) return (long)raw;
            int shift = 64 - bits;
            return ((long)(raw << shift)) >> shift;
        }

        public void WriteUInteger(ulong value, byte bits) => WriteBits(value, bits);

        public ulong ReadUInteger(byte bits) => ReadBits(bits);

        // ---- null flags ----

        /// <summary>
        /// Writes whether <paramref name="value"/> is present. Returns true when it is not null (the
        /// caller then writes its content), false when it is null (nothing more to write). Types
        /// that cannot be null write nothing and return true.
        /// A null is written as two bits (0, 0); the pair (0, 1) is reserved for
        /// <see cref="HandleNullScenarios{T}"/>, which follows it with the whole value.
        /// </summary>
        public bool WriteIsNull<T>(T value)
        {
            if (!NullInfo<T>.canBeNull)
                return true;
            if (value != null)
            {
                WriteBits(1, 1);
                return true;
            }
            WriteBits(0, 2);
            return false;
        }

        /// <summary>
        /// Reads what <see cref="WriteIsNull{T}"/> or <see cref="HandleNullScenarios{T}"/> wrote.
        /// Returns true when a value follows: <paramref name="value"/> then holds an instance to
        /// read into (a new one is made if it was null). Returns false when it is complete: null,
        /// or a whole value that was read here.
        /// </summary>
        public bool ReadIsNull<T>(ref T value)
        {
            if (!ReadNullFlag(ref value))
                return false;
            if (value == null)
                value = NullInfo<T>.CreateInstance();
            return true;
        }

        /// <summary>
        /// Like <see cref="ReadIsNull{T}"/> but makes no instance: true means "present, content
        /// follows" and <paramref name="value"/> is left as it was.
        /// </summary>
        internal bool ReadNullFlag<T>(ref T value)
        {
            if (!NullInfo<T>.canBeNull)
                return true;
            if (ReadBit())
                return true;
            if (ReadBit())
            {
                T whole = default;
                Packer<T>.Read(this, ref whole);
                value = whole;
                return false;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// For delta writers, after their changed flag. When both values are present it writes a
        /// "present" bit and returns true: the caller then writes field deltas. Otherwise it writes
        /// the case completely (null, or the whole new value when the old one was null), sets
        /// <paramref name="changed"/> and returns false.
        /// Readers decode it with <see cref="ReadIsNull{T}"/>.
        /// </summary>
        public bool HandleNullScenarios<T>(T oldValue, T newValue, ref bool changed)
        {
            if (!NullInfo<T>.canBeNull)
                return true;
            bool oldNull = oldValue == null;
            bool newNull = newValue == null;
            if (!oldNull && !newNull)
            {
                WriteBits(1, 1);
                return true;
            }
            if (newNull)
            {
                WriteBits(0, 2);
                changed = !oldNull;
                return false;
            }
            // old is null, new is not: (0, 1) then the whole value.
            WriteBits(0, 1);
            WriteBits(1, 1);
            Packer<T>.Write(this, newValue);
            changed = true;
            return false;
        }

        // ---- typed helpers ----

        public void Write<T>(T value) => Packer<T>.Write(this, value);

        public void Read<T>(ref T value) => Packer<T>.Read(this, ref value);

        public T Read<T>()
        {
            T value = default;
            Packer<T>.Read(this, ref value);
            return value;
        }

        // ---- access to the data ----

        /// <summary>The data written so far (whole bytes), without copying.</summary>
        public ArraySegment<byte> ToByteData() => new ArraySegment<byte>(_buffer, 0, length);

        public ReadOnlySpan<byte> AsSpan() => new ReadOnlySpan<byte>(_buffer, 0, length);

        /// <summary>A copy of the data written so far (whole bytes).</summary>
        public byte[] ToArray() => AsSpan().ToArray();

        /// <summary>Returns a pooled packer to its pool; does nothing for others.</summary>
        public void Dispose()
        {
            if (pooled)
                BitPackerPool.Free(this);
        }

        public override string ToString() => $"BitPacker(position {_positionInBits} bits, length {_lengthInBits} bits)";

        // ---- internals ----

        private void EnsureCapacityBits(int bits)
        {
            int bytes = (bits + 7) >> 3;
            if (bytes <= _buffer.Length)
                return;
            int size = _buffer.Length;
            while (size < bytes)
                size = size < 1 << 29 ? size * 2 : int.MaxValue;
            Array.Resize(ref _buffer, size);
        }

        private void ClearBits(int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int p = start + i;
                _buffer[p >> 3] &= (byte)~(1 << (p & 7));
            }
        }

        internal void EnsureReadable(int bits)
        {
            if (bits > _lengthInBits - _positionInBits)
                throw new EndOfStreamException($"BitPacker: reading {bits} bits at {_positionInBits}, but the data ends at {_lengthInBits}.");
        }

        /// <summary>Throws when a count read from the wire cannot fit in what is left (each item at least <paramref name="minBitsEach"/> bits).</summary>
        internal void EnsureCountFits(long count, int minBitsEach)
        {
            if (count < 0 || count * minBitsEach > _lengthInBits - _positionInBits)
                throw new EndOfStreamException($"BitPacker: a count of {count} does not fit in the {_lengthInBits - _positionInBits} bits left.");
        }
    }

    /// <summary>A pool of packers. Get one, use it, then <see cref="BitPacker.Dispose"/> it (or call <see cref="Free"/>).</summary>
    public static class BitPackerPool
    {
        private static readonly Stack<BitPacker> _pool = new Stack<BitPacker>();
        private static readonly object _lock = new object();

        /// <summary>An empty packer from the pool.</summary>
        public static BitPacker Get()
        {
            BitPacker packer = null;
            lock (_lock)
            {
                if (_pool.Count > 0)
                    packer = _pool.Pop();
            }
            packer ??= new BitPacker();
            packer.pooled = true;
            packer.inPool = false;
            packer.ResetPositionAndClear();
            return packer;
        }

        /// <summary>An empty packer; the flag exists for callers that say whether they will read or write.</summary>
        public static BitPacker Get(bool readMode) => Get();

        /// <summary>A packer from the pool holding a copy of <paramref name="data"/>, positioned for reading.</summary>
        public static BitPacker Get(ReadOnlySpan<byte> data)
        {
            var packer = Get();
            packer.Load(data);
            return packer;
        }

        public static void Free(BitPacker packer)
        {
            if (packer == null || packer.inPool)
                return;
            packer.inPool = true;
            packer.pooled = true;
            packer.ResetPositionAndClear();
            lock (_lock)
            {
                if (_pool.Count < 256)
                    _pool.Push(packer);
            }
        }
    }
}
