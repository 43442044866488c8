/*
 * Server chat limits: a local radius with candidate and recipient caps, a shout recipient cap, and
 * a token capacity and tokens-per-second rate for each of the local, shout, whisper and global
 * channels.
 */
namespace Server.Chat
{
    public interface IServerChatSettings
    {
        float LocalRadiusMeters { get; }
        int MaxLocalCandidates { get; }
        int MaxLocalRecipients { get; }
        int MaxShoutRecipients { get; }
        double LocalTokenCapacity { get; }
        double LocalTokensPerSecond { get; }
        double ShoutTokenCapacity { get; }
        double ShoutTokensPerSecond { get; }
        double WhisperTokenCapacity { get; }
        double WhisperTokensPerSecond { get; }
        double GlobalTokenCapacity { get; }
        double GlobalTokensPerSecond { get; }
    }
}
