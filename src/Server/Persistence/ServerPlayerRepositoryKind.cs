namespace Server.Persistence
{
    /// <summary>
    ///     Selects the account and hero store consumed by the server composition root.
    /// </summary>
    public enum ServerPlayerRepositoryKind
    {
        /// <summary>
        /// File and Cloud select different stores for the same repository contract.
        /// </summary>
        File,
        Cloud
    }
}
