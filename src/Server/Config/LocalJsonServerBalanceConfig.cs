/*
 * Loads balance multipliers from server-balance.json in the streaming assets folder, once at
 * construction, and serves them through IServerBalanceConfig. A missing, blank, unreadable or
 * unparseable file yields the built-in defaults. A parsed file goes through Sanitize, which
 * replaces each out-of-range value with its default.
 */
using System;
using System.IO;
using UnityEngine;

namespace Server.Config
{
    [Serializable]
    public sealed class LocalJsonServerBalanceConfig : IServerBalanceConfig
    {
        private const string FileName = "server-balance.json";

        private readonly Payload _payload;

        public float EnemyExpDifficulty => _payload.enemyExpDifficulty;
        public float EnemySpDifficulty => _payload.enemySpDifficulty;
        public float PlayerLevelDifficulty => _payload.playerLevelDifficulty;
        public float ScaleMinGoldDropped => _payload.scaleMinGoldDropped;
        public float ScaleMaxGoldDropped => _payload.scaleMaxGoldDropped;

        public LocalJsonServerBalanceConfig()
        {
            _payload = LoadPayload();
        }

        private static Payload LoadPayload()
        {
            Payload defaults = new();
            string filePath = Path.Combine(Application.streamingAssetsPath, FileName);

            // Any exception from file access or parsing falls back to the defaults, so
            // construction does not fail on a bad file.
            try
            {
                if (!File.Exists(filePath))
                    return defaults;

                string json = File.ReadAllText(filePath);
                if (string.IsNullOrWhiteSpace(json))
                    return defaults;

                Payload parsed = JsonUtility.FromJson<Payload>(json);
                if (parsed == null)
                    return defaults;

                Sanitize(parsed, defaults);
                return parsed;
            }
            catch (Exception)
            {
                return defaults;
            }
        }

        /// <summary>
        /// Experience and level difficulty must be above zero, SP difficulty and minimum gold may
        /// be zero, and maximum gold may not fall below minimum gold.
        /// </summary>
        private static void Sanitize(Payload payload, Payload defaults)
        {
            if (payload.enemyExpDifficulty <= 0.0f)
                payload.enemyExpDifficulty = defaults.enemyExpDifficulty;

            if (payload.enemySpDifficulty < 0.0f)
                payload.enemySpDifficulty = defaults.enemySpDifficulty;

            if (payload.playerLevelDifficulty <= 0.0f)
                payload.playerLevelDifficulty = defaults.playerLevelDifficulty;

            if (payload.scaleMinGoldDropped < 0.0f)
                payload.scaleMinGoldDropped = defaults.scaleMinGoldDropped;

            // For example, min 8 and max 5 give max = Max(8, 6) = 8, while min 2 and max 1 give
            // max 6.
            if (payload.scaleMaxGoldDropped < payload.scaleMinGoldDropped)
                payload.scaleMaxGoldDropped = Mathf.Max(payload.scaleMinGoldDropped, defaults.scaleMaxGoldDropped);
        }

        [Serializable]
        private sealed class Payload
        {
            /// <summary>
            /// These defaults are the same numbers that FallbackServerBalanceConfig returns.
            /// </summary>
            public float enemyExpDifficulty = 0.75f;
            public float enemySpDifficulty = 0.2f;
            public float playerLevelDifficulty = 2.2f;
            public float scaleMinGoldDropped = 3.5f;
            public float scaleMaxGoldDropped = 6f;
        }
    }
}
