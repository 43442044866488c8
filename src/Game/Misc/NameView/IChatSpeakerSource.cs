/*
 * Answers whether an object matches a chat speaker, given a hero id and a player name.
 */
namespace Game.Misc.NameView
{
    public interface IChatSpeakerSource
    {
        bool MatchesChatSpeaker(int heroId, string playerName);
    }
}
