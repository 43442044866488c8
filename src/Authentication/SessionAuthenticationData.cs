/*
 * Defines the data sent during session authentication. PurrNet packs the payload and
 * ContentReleaseId automatically through IPackedAuto, while the denial enum gets a hand-registered
 * packer that sends it as a byte. ContentReleaseId turns a content version string into either a
 * default value for "builtin" or four 64-bit parts read from 64 hexadecimal characters. Matches
 * compares two ids field by field.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using PurrNet.Packing;

namespace Authentication
{
    public struct SessionAuthenticationPayload : IPackedAuto
    {
        public string clientVersion;
        public string sessionToken;
        public int heroId;
        public ContentReleaseId contentVersion;
    }

    public struct ContentReleaseId : IPackedAuto
    {
        public bool isHash;
        public ulong part1;
        public ulong part2;
        public ulong part3;
        public ulong part4;

        /// <summary>
        /// Any value other than exactly "builtin" must start with 64 hex characters. A shorter
        /// string makes AsSpan throw ArgumentOutOfRangeException, non-hex text throws
        /// FormatException, and characters after the 64th are ignored.
        /// </summary>
        internal static ContentReleaseId Parse(string version)
        {
            if (version == "builtin")
            {
                return default;
            }
            return new ContentReleaseId
            {
                isHash = true,
                part1 = ParsePart(version, 0),
                part2 = ParsePart(version, 16),
                part3 = ParsePart(version, 32),
                part4 = ParsePart(version, 48)
            };
        }

        /// <summary>
        /// Example: offset 16 parses characters 16 to 31 as one hexadecimal ulong; no sign or 0x
        /// prefix is accepted.
        /// </summary>
        private static ulong ParsePart(string version, int offset)
        {
            return ulong.Parse(version.AsSpan(offset, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The default "builtin" id matches only another default id, never a parsed hash.
        /// </summary>
        internal bool Matches(ContentReleaseId other)
        {
            return isHash == other.isHash &&
                   part1 == other.part1 &&
                   part2 == other.part2 &&
                   part3 == other.part3 &&
                   part4 == other.part4;
        }
    }

    public static class SessionAuthenticationDenialPacker
    {
        [RegisterPackers(100)]
        static void Register()
        {
            Packer<SessionAuthenticationDenial>.RegisterWriter(Write);
            Packer<SessionAuthenticationDenial>.RegisterReader(Read);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(this BitPacker packer, SessionAuthenticationDenial value)
        {
            // The enum travels as the unsigned integer of its byte value.
            byte raw = (byte)value;
            PackUIntegers.Write(packer, raw);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(this BitPacker packer, ref SessionAuthenticationDenial value)
        {
            byte raw = 0;
            PackUIntegers.Read(packer, ref raw);
            // Any received byte other than ClientVersionMismatch's value decodes as Rejected, so
            // unknown values fall back to the generic denial.
            value = raw == (byte)SessionAuthenticationDenial.ClientVersionMismatch
                ? SessionAuthenticationDenial.ClientVersionMismatch
                : SessionAuthenticationDenial.Rejected;
        }
    }
}
