/*
 * Serializes chat text and sender names as length-prefixed UTF-8 for PurrNet's BitPacker. Register
 * adds the writer and reader for both wire types, and each pair hands off to Utf8Codec with its
 * own byte limit from ChatProtocol. On the wire the byte count comes first as a ushort, followed
 * by one packed value per byte. The reader checks that count against the same limit before it
 * reads any bytes.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using PurrNet.Packing;

namespace Game.Chat
{
    /// <summary>
    /// Byte packers for chat wire strings. Invalid UTF-8 throws SerializationException.
    /// </summary>
    public static class ChatWireStringPackers
    {
        [RegisterPackers(100)]
        private static void Register()
        {
            Packer<ChatWireText>.RegisterWriter(Write);
            Packer<ChatWireText>.RegisterReader(Read);
            Packer<ChatWireName>.RegisterWriter(Write);
            Packer<ChatWireName>.RegisterReader(Read);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(this BitPacker packer, ChatWireText value)
        {
            Utf8Codec.Write(packer, value.Value, ChatProtocol.MAX_TEXT_UTF8_BYTES);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(this BitPacker packer, ref ChatWireText value)
        {
            value = new ChatWireText(Utf8Codec.Read(packer, ChatProtocol.MAX_TEXT_UTF8_BYTES));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write(this BitPacker packer, ChatWireName value)
        {
            Utf8Codec.Write(packer, value.Value, ChatProtocol.MAX_NAME_UTF8_BYTES);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Read(this BitPacker packer, ref ChatWireName value)
        {
            value = new ChatWireName(Utf8Codec.Read(packer, ChatProtocol.MAX_NAME_UTF8_BYTES));
        }

        private sealed class Utf8Codec
        {
            public static void Write(BitPacker packer, string value, int maxBytes)
            {
                // A null string is written as an empty one, so the reader returns an empty string
                // rather than null.
                if (value == null)
                    value = string.Empty;

                // The strict encoder throws on unpaired surrogates instead of writing replacement
                // bytes.
                var byteCount = STRICT_UTF8.GetByteCount(value);
                // The limit counts bytes, not characters, and it is checked before anything is
                // written.
                if (byteCount > maxBytes)
                    throw new SerializationException($"Chat UTF-8 payload exceeds {maxBytes} bytes.");

                PackUIntegers.Write(packer, (ushort)byteCount);
                if (byteCount == 0)
                    return;

                // The rented array can be longer than byteCount, so only the first byteCount bytes
                // are packed; the finally block always returns it to the pool.
                var buffer = ArrayPool<byte>.Shared.Rent(byteCount);
                try
                {
                    STRICT_UTF8.GetBytes(value, 0, value.Length, buffer, 0);
                    for (var i = 0; i < byteCount; i++)
                        PackUIntegers.Write(packer, buffer[i]);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                }
            }

            public static string Read(BitPacker packer, int maxBytes)
            {
                ushort byteCount = 0;
                PackUIntegers.Read(packer, ref byteCount);

                // An oversized length is rejected before any buffer is rented.
                if (byteCount > maxBytes)
                    throw new SerializationException($"Invalid chat UTF-8 payload length: {byteCount}.");

                if (byteCount == 0)
                    return string.Empty;

                var buffer = ArrayPool<byte>.Shared.Rent(byteCount);
                try
                {
                    for (var i = 0; i < byteCount; i++)
                        PackUIntegers.Read(packer, ref buffer[i]);

                    // Decodes only the byteCount bytes that were read; the strict decoder throws
                    // on malformed sequences, and the catch below rethrows that as a
                    // SerializationException.
                    return STRICT_UTF8.GetString(buffer, 0, byteCount);
                }
                catch (DecoderFallbackException exception)
                {
                    throw new SerializationException("Invalid UTF-8 in chat payload.", exception);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(buffer);
                }
            }

            /// <summary>
            /// Shared by both directions: writes no byte order mark, and throws on invalid input
            /// instead of replacing it.
            /// </summary>
            private static readonly UTF8Encoding STRICT_UTF8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
        }
    }
}
