/*
 * Holds the process-wide balance config behind a static property, so code without injection can
 * read it. It starts on hard-coded fallback values, and Configure replaces it.
 */
namespace Server.Config
{
    public static class ServerBalanceConfigBridge
    {
        private static IServerBalanceConfig _current = new FallbackServerBalanceConfig();

        public static IServerBalanceConfig Current => _current;

        public static void Configure(IServerBalanceConfig config)
        {
            // Null restores the fallback, so Current never returns null.
            _current = config ?? new FallbackServerBalanceConfig();
        }

        private sealed class FallbackServerBalanceConfig : IServerBalanceConfig
        {
            public float EnemyExpDifficulty => 0.75f;
            public float EnemySpDifficulty => 0.2f;
            public float PlayerLevelDifficulty => 2.2f;
            public float ScaleMinGoldDropped => 3.5f;
            public float ScaleMaxGoldDropped => 6f;
        }
    }
}
