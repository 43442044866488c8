/*
 * Tests chat input from the typed line to the wire. ChatCommandParser picks the channel from a
 * prefix: /p for party, ! for shout, a double quote for a whisper to the following name, or the
 * fallback channel. ChatTextValidator trims text, refuses control characters, more than one line
 * break and broken surrogates, and limits length in text elements, UTF-16 units and UTF-8 bytes.
 * The PurrNet packers for chat names and texts must be registered before use and throw on
 * oversized text.
 */
using System.Runtime.Serialization;
using Game.Chat;
using PurrNet.Packing;
using Xunit;

namespace Program.Tests.Game
{
    // The chat HUD parses the typed line, then the sender and the server normalize its text.
    public class ChatTests
    {
        private static ChatCommand Parse(string line)
        {
            // Local is the fallback channel for lines without a prefix.
            Assert.True(ChatCommandParser.TryParse(line, ChatChannel.Local, null, out var command));
            return command;
        }

        [Fact]
        public void Prefixes_pick_party_shout_whisper_or_the_fallback_channel()
        {
            // Spaces after the prefix are dropped from the message.
            var party = Parse("/p  meet at the gate");
            Assert.Equal((ChatChannel.Party, "", "meet at the gate"), (party.Channel, party.RecipientName, party.Text));

            var shout = Parse("! selling potions");
            Assert.Equal((ChatChannel.Shout, "selling potions"), (shout.Channel, shout.Text));

            var whisper = Parse("\"Bob hi there");
            // The first word after the quote is the recipient; the rest is the text.
            Assert.Equal((ChatChannel.Whisper, "Bob", "hi there"), (whisper.Channel, whisper.RecipientName, whisper.Text));

            // Only the exact prefix counts, so "/party" stays in the fallback channel with its
            // full text.
            var plain = Parse("/party tonight");
            Assert.Equal((ChatChannel.Local, "", "/party tonight"), (plain.Channel, plain.RecipientName, plain.Text));
        }

        [Theory]
        [InlineData("   ")]
        [InlineData("/p")]
        [InlineData("/p   ")]
        [InlineData("!")]
        [InlineData("\"Bob")]
        [InlineData("\" hi")]
        public void Prefixes_with_nothing_to_send_are_rejected(string line)
        {
            Assert.False(ChatCommandParser.TryParse(line, ChatChannel.Local, "x", out _));
        }
        [Fact]
        public void Validator_trims_and_accepts_text_within_its_limits()
        {
            // A single line break is allowed inside a message; only the outer spaces are trimmed.
            Assert.True(ChatTextValidator.TryNormalizeMessage("  hello\nworld ", out var text, out var reason));
            Assert.Equal(("hello\nworld", ChatRejectReason.None), (text, reason));
            Assert.True(ChatTextValidator.TryNormalizeName(" Bob ", out var name));
            Assert.Equal("Bob", name);
        }

        [Theory]
        [InlineData("two\nline\nbreaks", ChatRejectReason.InvalidText)]
        [InlineData("bell\u0007", ChatRejectReason.InvalidText)]
        [InlineData("   ", ChatRejectReason.InvalidText)]
        public void Validator_rejects_control_characters_and_broken_text(string raw, ChatRejectReason expected)
        {
            Assert.False(ChatTextValidator.TryNormalizeMessage(raw, out _, out var reason));
            Assert.Equal(expected, reason);
        }

        [Fact]
        public void Validator_counts_elements_utf16_units_and_utf8_bytes()
        {
            // 121 units is past the limit of 120.
            Assert.False(ChatTextValidator.TryNormalizeMessage(new string('a', 121), out _, out var tooManyUnits));
            Assert.Equal(ChatRejectReason.MessageTooLong, tooManyUnits);
            // Sixty-one elements is past the limit of 60, even though 61 units and bytes would be
            // within theirs.
            Assert.False(ChatTextValidator.TryNormalizeMessage(new string('a', 61), out _, out var tooManyElements));
            Assert.Equal(ChatRejectReason.MessageTooLong, tooManyElements);
            // Sixty four-byte code points fill the 240-byte limit exactly.
            Assert.True(ChatTextValidator.TryNormalizeMessage(string.Concat(System.Linq.Enumerable.Repeat("\U0001F600", 60)), out _, out _));
            Assert.False(ChatTextValidator.TryNormalizeName("line\nbreak", out _));
            // An unpaired high surrogate is broken UTF-16, so the text is refused as invalid and
            // not as too long.
            Assert.False(ChatTextValidator.TryNormalizeMessage("lone \ud800 surrogate", out _, out var broken));
            Assert.Equal(ChatRejectReason.InvalidText, broken);
        }

        [Fact]
        public void Wire_packers_round_trip_a_chat_name_and_text_and_refuse_oversized_text()
        {
            // Packers must be registered before Packer<T> can write these types.
            PackerRegistry.RunRegisterPackers();
            using var packer = BitPackerPool.Get();
            Packer<ChatWireName>.Write(packer, new ChatWireName("Борис"));
            Packer<ChatWireText>.Write(packer, new ChatWireText("привет, мир"));
            // Moves back to the start so the reads see what was just written.
            packer.ResetPosition();

            ChatWireName name = default;
            ChatWireText text = default;
            Packer<ChatWireName>.Read(packer, ref name);
            Packer<ChatWireText>.Read(packer, ref text);
            Assert.Equal(("Борис", "привет, мир"), (name.Value, text.Value));

            // 121 of 'ж' is 121 UTF-16 units and 242 UTF-8 bytes, over both text limits, so the
            // write throws.
            Assert.Throws<SerializationException>(() => Packer<ChatWireText>.Write(packer, new ChatWireText(new string('ж', 121))));
        }
    }
}
