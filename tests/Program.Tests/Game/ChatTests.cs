using Game.Chat;
using Xunit;

namespace Program.Tests.Game
{
    // The chat HUD parses the typed line, then the sender and the server normalize its text.
    public class ChatTests
    {
        private static ChatCommand Parse(string line)
        {
            Assert.True(ChatCommandParser.TryParse(line, ChatChannel.Local, null, out var command));
            return command;
        }

        [Fact]
        public void Prefixes_pick_party_shout_whisper_or_the_fallback_channel()
        {
            var party = Parse("/p  meet at the gate");
            Assert.Equal((ChatChannel.Party, "", "meet at the gate"), (party.Channel, party.RecipientName, party.Text));

            var shout = Parse("! selling potions");
            Assert.Equal((ChatChannel.Shout, "selling potions"), (shout.Channel, shout.Text));

            var whisper = Parse("\"Bob hi there");
            Assert.Equal((ChatChannel.Whisper, "Bob", "hi there"), (whisper.Channel, whisper.RecipientName, whisper.Text));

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
    }
}
