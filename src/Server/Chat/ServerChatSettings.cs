/*
 * Fixed chat limits: recipient caps and radius for local and shout chat, and a capacity and
 * per-second rate for each rate-limited channel.
 */
using UnityEngine;

namespace Server.Chat
{
    public sealed class ServerChatSettings : IServerChatSettings
    {
        public float LocalRadiusMeters => 10.0f;
        public int MaxLocalCandidates => 512;
        public int MaxLocalRecipients => 128;
        public int MaxShoutRecipients => 256;

        public double LocalTokenCapacity => 4.0;
        public double LocalTokensPerSecond => 1.0;

        public double ShoutTokenCapacity => 1.0;
        /// <summary>
        /// At 0.1 per second, one spent shout token takes 10 seconds to come back.
        /// </summary>
        public double ShoutTokensPerSecond => 0.1;

        public double WhisperTokenCapacity => 5.0;
        public double WhisperTokensPerSecond => 2.0;

        public double GlobalTokenCapacity => 128.0;
        public double GlobalTokensPerSecond => 64.0;
    }
}
