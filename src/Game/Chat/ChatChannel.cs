/*
 * Byte-backed chat channels with fixed codes 0 to 4, with Local as the default.
 */
namespace Game.Chat
{
    public enum ChatChannel : byte
    {
        Local      = 0,
        Shout      = 1,
        Whisper    = 2,
        System     = 3,
        Party      = 4,
    }
}
