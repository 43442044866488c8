namespace Server.Party
{
    /// <summary>
    ///     Explains why an assist was not automatically applied or queued.
    ///     Human and automated callers can use the same broadcast value.
    /// </summary>
    public enum PartyAssistResult : byte
    {
        /// <summary>
        /// Success is 0 so a default value reads as success; the rest are explicit to keep byte
        /// values stable.
        /// </summary>
        Success = 0,
        NotInSameParty = 1,
        MemberUnavailable = 2,
        TargetUnavailable = 3,
        RateLimited = 4
    }
}
