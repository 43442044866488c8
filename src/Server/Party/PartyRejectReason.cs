/*
 * Byte-coded party request rejection reasons with explicit values, so reordering members does not
 * change their numbers.
 */
namespace Server.Party
{
    public enum PartyRejectReason : byte
    {
        None = 0,
        ServiceUnavailable = 1,
        RateLimited = 2,
        InvalidRequest = 3,
        PlayerUnavailable = 4,
        AlreadyInParty = 5,
        NotLeader = 6,
        PartyFull = 7,
        InvitationMissing = 8,
        InvitationExpired = 9
    }
}
