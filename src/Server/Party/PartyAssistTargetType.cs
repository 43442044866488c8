namespace Server.Party
{
    /// <summary>
    ///     Selects how the server resolves an assisted action from the viewer's current target.
    /// </summary>
    public enum PartyAssistTargetType : byte
    {
        /// <summary>
        /// Values are explicit because they travel as bytes; keep them stable.
        /// </summary>
        None = 0,
        Enemy = 1,
        Hero = 2
    }
}
