// Stands in for PurrNet's PackUIntegers: compact unsigned integers.
using System.IO;

namespace PurrNet.Packing
{
    /// <summary>
    /// Unsigned integers in few bits. A byte is its 8 bits; wider values are variable length:
    /// groups of 7 bits, low group first, each followed by a bit saying whether another group
    /// follows (so values below 128 take 8 bits). Reading rejects values wider than the target type.
    /// </summary>
    public static class PackUIntegers
    {
        public static void Write(BitPacker packer, byte value) => packer.WriteBits(value, 8);

        public static void Read(BitPacker packer, ref byte value) => value = (byte)packer.ReadBits(8);

        public static void Write(BitPacker packer, ushort value) => WriteVar(packer, value);

        public static void Read(BitPacker packer, ref ushort value) => value = (ushort)ReadVar(packer, ushort.MaxValue);

        public static void Write(BitPacker packer, uint value) => WriteVar(packer, value);

        public static void Read(BitPacker packer, ref uint value) => value = (uint)ReadVar(packer, uint.MaxValue);

        public static void Write(BitPacker packer, ulong value) => WriteVar(packer, value);

        public static void Read(BitPacker packer, ref ulong value) => value = ReadVar(packer, ulong.MaxValue);

        private static void WriteVar(BitPacker packer, ulong value)
        {
            while (true)
            {
                ulong group = value & 0x7F;
                value >>= 7;
                bool more = value != 0;
                packer.WriteBits(group | (more ? 0x80UL : 0UL), 8);
                if (!more)
                    return;
            }
        }

        private static ulong ReadVar(BitPacker packer, ulong max)
        {
            ulong result = 0;
            for (int shift = 0; shift < 70; shift += 7)
            {
                ulong b = packer.ReadBits(8);
                ulong group = b & 0x7F;
                if (shift == 63 && group > 1)
                    throw new InvalidDataException("BitPacker: a packed integer overflows 64 bits.");
                result |= group << shift;
                if ((b & 0x80) == 0)
                {
                    if (result > max)
                        throw new InvalidDataException($"BitPacker: packed integer {result} is larger than {max}.");
                    return result;
                }
            }
            throw new InvalidDataException("BitPacker: a packed integer is longer than 64 bits.");
        }
    }
}
