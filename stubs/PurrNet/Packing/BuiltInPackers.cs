// Stands in for PurrNet's packers of primitives, strings and ids.
using System;
using System.Collections.Generic;
using System.IO;

namespace PurrNet.Packing
{
    /// <summary>
    /// Packers that need no registration. Integers go in their full width, floats as their bits,
    /// bool as one bit; a string is a null flag, its length and its UTF-16 code units as variable
    /// length integers (so any string, even with lone surrogates, comes back exactly).
    /// </summary>
    internal static partial class BuiltInPackers
    {
        /// <summary>
        /// Builds, when the class is first initialized, one table from each supported type to its
        /// write and read delegates, and TryGet returns that pair with true, or two nulls with
        /// false for a type the table lacks. Each reader takes back the fields in the order its
        /// writer put them. Further entries come from AddUnityPackers, a partial method that adds
        /// nothing unless another part of this class gives it a body.
        /// </summary>
        private static readonly Dictionary<Type, (Delegate writer, Delegate reader)> _table = Build();

        public static bool TryGet(Type type, out Delegate writer, out Delegate reader)
        {
            if (_table.TryGetValue(type, out var pair))
            {
                writer = pair.writer;
                reader = pair.reader;
                return true;
            }
            writer = null;
            reader = null;
            return false;
        }

        private static void Add<T>(Dictionary<Type, (Delegate, Delegate)> table, WriteFunc<T> writer, ReadFunc<T> reader)
        {
            table[typeof(T)] = (writer, reader);
        }

        static partial void AddUnityPackers(Dictionary<Type, (Delegate, Delegate)> table);

        private static Dictionary<Type, (Delegate, Delegate)> Build()
        {
            var t = new Dictionary<Type, (Delegate, Delegate)>();
            Add<bool>(t, (p, v) => p.WriteBit(v), (BitPacker p, ref bool v) => v = p.ReadBit());
            Add<byte>(t, (p, v) => p.WriteBits(v, 8), (BitPacker p, ref byte v) => v = (byte)p.ReadBits(8));
            Add<sbyte>(t, (p, v) => p.WriteBits((byte)v, 8), (BitPacker p, ref sbyte v) => v = (sbyte)(byte)p.ReadBits(8));
            Add<short>(t, (p, v) => p.WriteBits((ushort)v, 16), (BitPacker p, ref short v) => v = (short)(ushort)p.ReadBits(16));
            Add<ushort>(t, (p, v) => p.WriteBits(v, 16), (BitPacker p, ref ushort v) => v = (ushort)p.ReadBits(16));
            Add<char>(t, (p, v) => p.WriteBits(v, 16), (BitPacker p, ref char v) => v = (char)p.ReadBits(16));
            Add<int>(t, (p, v) => p.WriteBits((uint)v, 32), (BitPacker p, ref int v) => v = (int)(uint)p.ReadBits(32));
            Add<uint>(t, (p, v) => p.WriteBits(v, 32), (BitPacker p, ref uint v) => v = (uint)p.ReadBits(32));
            Add<long>(t, (p, v) => p.WriteBits((ulong)v, 64), (BitPacker p, ref long v) => v = (long)p.ReadBits(64));
            Add<ulong>(t, (p, v) => p.WriteBits(v, 64), (BitPacker p, ref ulong v) => v = p.ReadBits(64));
            Add<float>(t, (p, v) => p.WriteBits((uint)BitConverter.SingleToInt32Bits(v), 32), (BitPacker p, ref float v) => v = BitConverter.Int32BitsToSingle((int)(uint)p.ReadBits(32)));
            Add<double>(t, (p, v) => p.WriteBits((ulong)BitConverter.DoubleToInt64Bits(v), 64), (BitPacker p, ref double v) => v = BitConverter.Int64BitsToDouble((long)p.ReadBits(64)));
            Add<decimal>(t, WriteDecimal, ReadDecimal);
            Add<IntPtr>(t, (p, v) => p.WriteBits((ulong)(long)v, 64), (BitPacker p, ref IntPtr v) => v = (IntPtr)(long)p.ReadBits(64));
            Add<UIntPtr>(t, (p, v) => p.WriteBits((ulong)v, 64), (BitPacker p, ref UIntPtr v) => v = (UIntPtr)p.ReadBits(64));
            Add<string>(t, WriteString, ReadString);
            Add<DateTime>(t, (p, v) => p.WriteBits((ulong)v.ToBinary(), 64), (BitPacker p, ref DateTime v) => v = DateTime.FromBinary((long)p.ReadBits(64)));
            Add<TimeSpan>(t, (p, v) => p.WriteBits((ulong)v.Ticks, 64), (BitPacker p, ref TimeSpan v) => v = new TimeSpan((long)p.ReadBits(64)));
            Add<DateTimeOffset>(t, WriteDateTimeOffset, ReadDateTimeOffset);
            Add<Guid>(t, WriteGuid, ReadGuid);
            Add<Type>(t, WriteTypeValue, ReadTypeValue);
            Add<PlayerID>(t, WritePlayerID, ReadPlayerID);
            Add<NetworkID>(t, WriteNetworkID, ReadNetworkID);
            Add<SceneID>(t, (p, v) => p.WriteBits(v.id, 16), (BitPacker p, ref SceneID v) => v = new SceneID((ushort)p.ReadBits(16)));
            AddUnityPackers(t);
            return t;
        }

        private static void WriteString(BitPacker packer, string value)
        {
            if (!packer.WriteIsNull(value))
                return;
            PackUIntegers.Write(packer, (uint)value.Length);
            for (int i = 0; i < value.Length; i++)
                PackUIntegers.Write(packer, (uint)value[i]);
        }

        private static void ReadString(BitPacker packer, ref string value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            uint length = 0;
            PackUIntegers.Read(packer, ref length);
            packer.EnsureCountFits(length, 8);
            if (length == 0)
            {
                value = string.Empty;
                return;
            }
            value = string.Create((int)length, packer, (span, p) =>
            {
                for (int i = 0; i < span.Length; i++)
                {
                    uint c = 0;
                    PackUIntegers.Read(p, ref c);
                    if (c > char.MaxValue)
                        throw new InvalidDataException($"BitPacker: character code {c} in a string is out of range.");
                    span[i] = (char)c;
                }
            });
        }

        private static void WriteDecimal(BitPacker packer, decimal value)
        {
            Span<int> bits = stackalloc int[4];
            decimal.GetBits(value, bits);
            for (int i = 0; i < 4; i++)
                packer.WriteBits((uint)bits[i], 32);
        }

        private static void ReadDecimal(BitPacker packer, ref decimal value)
        {
            Span<int> bits = stackalloc int[4];
            for (int i = 0; i < 4; i++)
                bits[i] = (int)(uint)packer.ReadBits(32);
            value = new decimal(bits);
        }

        private static void WriteDateTimeOffset(BitPacker packer, DateTimeOffset value)
        {
            packer.WriteBits((ulong)value.DateTime.Ticks, 64);
            packer.WriteBits((ulong)value.Offset.Ticks, 64);
        }

        private static void ReadDateTimeOffset(BitPacker packer, ref DateTimeOffset value)
        {
            long ticks = (long)packer.ReadBits(64);
            long offset = (long)packer.ReadBits(64);
            value = new DateTimeOffset(ticks, new TimeSpan(offset));
        }

        private static void WriteGuid(BitPacker packer, Guid value)
        {
            Span<byte> bytes = stackalloc byte[16];
            value.TryWriteBytes(bytes);
            packer.WriteBytes(bytes);
        }

        private static void ReadGuid(BitPacker packer, ref Guid value)
        {
            Span<byte> bytes = stackalloc byte[16];
            packer.ReadBytes(bytes);
            value = new Guid(bytes);
        }

        private static void WriteTypeValue(BitPacker packer, Type value)
        {
            if (!packer.WriteIsNull(value))
                return;
            TypePacking.WriteType(packer, value);
        }

        private static void ReadTypeValue(BitPacker packer, ref Type value)
        {
            if (!packer.ReadNullFlag(ref value))
                return;
            value = TypePacking.ReadType(packer);
        }

        private static void WritePlayerID(BitPacker packer, PlayerID value)
        {
            packer.WriteBits(value.id, 16);
            packer.WriteBit(value.isBot);
        }

        private static void ReadPlayerID(BitPacker packer, ref PlayerID value)
        {
            var id = (ushort)packer.ReadBits(16);
            var isBot = packer.ReadBit();
            value = new PlayerID(id, isBot);
        }

        private static void WriteNetworkID(BitPacker packer, NetworkID value)
        {
            PackUIntegers.Write(packer, value.id);
            WritePlayerID(packer, value.scope);
        }

        private static void ReadNetworkID(BitPacker packer, ref NetworkID value)
        {
            ulong id = 0;
            PackUIntegers.Read(packer, ref id);
            PlayerID scope = default;
            ReadPlayerID(packer, ref scope);
            value = new NetworkID(id, scope);
        }
    }
}
