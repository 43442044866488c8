/*
 * Tracks, process-wide, which authenticated account each connected player is bound to and which
 * hero each player currently plays. Two static maps must agree: one from player to session state,
 * and one from hero id to the player holding it. A player is bound first to an account, then to a
 * hero. Binding a hero that someone else holds moves it to the new player and reports who lost it,
 * and Clear releases a player's hero only if that player still holds it.
 */
using System.Collections.Generic;
using PurrNet;

namespace SaveData
{
    public readonly struct SaveDataOwnerSessionState
    {
        public readonly long AccountId;
        public readonly int CurrentHeroId;
        public readonly string CurrentHeroToken;

        public SaveDataOwnerSessionState(long accountId, int currentHeroId, string currentHeroToken)
        {
            AccountId = accountId;
            CurrentHeroId = currentHeroId;
            CurrentHeroToken = currentHeroToken;
        }
    }

    public static class SaveDataOwnerSession
    {
        private static readonly Dictionary<PlayerID, SaveDataOwnerSessionState> Sessions = new Dictionary<PlayerID, SaveDataOwnerSessionState>();
        private static readonly Dictionary<int, PlayerID> ActiveHeroPlayers = new Dictionary<int, PlayerID>();

        /// <summary>
        /// A player stays bound to the first account given. Repeating it returns true without
        /// resetting the hero, a different account returns false, and account ids of 0 or below are
        /// rejected.
        /// </summary>
        public static bool TryBindAuthenticatedAccount(PlayerID sender, long accountId, string logPrefix)
        {
            if (accountId <= 0)
            {
                return false;
            }

            if (Sessions.TryGetValue(sender, out var existing))
            {
                if (existing.AccountId != accountId)
                {
                    return false;
                }

                return true;
            }

            Sessions[sender] = new SaveDataOwnerSessionState(accountId, 0, null);
            return true;
        }
          
        public static bool TryBindCurrentHero(PlayerID sender, int heroId, string heroToken, string logPrefix)
        {
            return TryBindCurrentHero(sender, heroId, heroToken, logPrefix, out _, out _);
        }

        public static bool TryBindCurrentHero(
            PlayerID sender,
            int heroId,
            string heroToken,
            string logPrefix,
            out PlayerID replacedPlayer,
            out bool hasReplacedPlayer)
        {
            replacedPlayer = default;
            hasReplacedPlayer = false;
            if (!TryGetSession(sender, out var session))
            {
                return false;
            }

            if (heroId <= 0 || string.IsNullOrWhiteSpace(heroToken))
            {
                return false;
            }

            // Afterwards the previous holder's session still names this hero, but
            // IsCurrentHeroOwner fails for that player because the hero map now points at the
            // sender.
            if (ActiveHeroPlayers.TryGetValue(heroId, out var existingOwner) && existingOwner != sender)
            {
                hasReplacedPlayer = true;
                replacedPlayer = existingOwner;
            }

            // Frees the sender's old hero only when the sender still holds it, so a hero taken
            // over by another player is not released.
            if (session.CurrentHeroId > 0 &&
                session.CurrentHeroId != heroId &&
                ActiveHeroPlayers.TryGetValue(session.CurrentHeroId, out var previousOwner) &&
                previousOwner == sender)
            {
                ActiveHeroPlayers.Remove(session.CurrentHeroId);
            }

            // A token that passed the blank check is still non-empty once trimmed.
            var trimmedToken = heroToken.Trim();
            Sessions[sender] = new SaveDataOwnerSessionState(session.AccountId, heroId, trimmedToken);
            ActiveHeroPlayers[heroId] = sender;
            return true;
        }

        public static bool TryGetAccountId(PlayerID sender, out long accountId)
        {
            if (Sessions.TryGetValue(sender, out var session) && session.AccountId > 0)
            {
                accountId = session.AccountId;
                return true;
            }

            accountId = 0;
            return false;
        }

        /// <summary>
        /// True only when both maps agree: the hero maps to the sender, and the sender's session
        /// names the same hero.
        /// </summary>
        public static bool IsCurrentHeroOwner(PlayerID sender, int heroId)
        {
            return heroId > 0 &&
                   ActiveHeroPlayers.TryGetValue(heroId, out var owner) &&
                   owner == sender &&
                   Sessions.TryGetValue(sender, out var session) &&
                   session.CurrentHeroId == heroId;
        }

        public static bool TryGetSession(PlayerID sender, out SaveDataOwnerSessionState session)
        {
            return Sessions.TryGetValue(sender, out session) && session.AccountId > 0;
        }

        public static void Clear(PlayerID sender)
        {
            if (Sessions.TryGetValue(sender, out var session) &&
                session.CurrentHeroId > 0 &&
                ActiveHeroPlayers.TryGetValue(session.CurrentHeroId, out var owner) &&
                owner == sender)
            {
                ActiveHeroPlayers.Remove(session.CurrentHeroId);
            }

            Sessions.Remove(sender);
        }
        
        public static void ClearAllForTests()
        {
            Sessions.Clear();
            ActiveHeroPlayers.Clear();
        }
    }
}
