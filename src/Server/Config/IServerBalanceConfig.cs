namespace Server.Config
{
    /// <summary>
    ///     Used by the authoritative server-only progression runtime.
    ///     The serializable data-storage contract remains shared for offline play.
    /// </summary>
    public interface IServerBalanceConfig
    {
        /// <summary>
        /// Scaling factors for experience, skill points and gold drops.
        /// </summary>
        float EnemyExpDifficulty { get; }
        float EnemySpDifficulty { get; }
        float PlayerLevelDifficulty { get; }
        float ScaleMinGoldDropped { get; }
        float ScaleMaxGoldDropped { get; }
    }
}
