/*
 * Byte-backed codes 0 to 11 for refusing a chat message, with None (0) as the default value. The
 * explicit numbers keep each code stable even if members are reordered.
 */
namespace Game.Chat
{
    public enum ChatRejectReason : byte
    {
        None              = 0,
        ServiceUnavailable = 1,
        InvalidSender     = 2,
        InvalidChannel    = 3,
        InvalidText       = 4,
        MessageTooLong    = 5,
        RateLimited       = 6,
        DuplicateRequest  = 7,
        MissingLocation   = 8,
        RecipientNotFound = 9,
        TooManyRecipients = 10,
        NotInParty        = 11,
    }
}
