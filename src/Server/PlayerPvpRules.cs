/*
 * Pure PvP rule functions over karma, kill counts and flag timers. Resolve classifies a player,
 * CanAttack and CanDropOnDeath gate actions, and ApplyKill and the reduction helpers update
 * counters with clamping at 0 and int.MaxValue.
 */
using System;

namespace Server
{
    public static class PlayerPvpRules
    {
        public const int NORMAL_FLAG_SECONDS = 15;
        public const int COMBAT_FLAG_SECONDS = 30;
        public const int MIN_KARMA_GAIN = 240;
        public const int MAX_KARMA_GAIN = int.MaxValue;
        public const int MIN_DEATH_KARMA_REDUCTION = 240;
        public const int SAFE_PK_KILLS = 5;
        public const float PK_DROP_CHANCE_PERCENT = 70f;
        public const int PK_DROP_ROUNDS = 1;
        public const int PK_DROP_MAX_ITEMS = 10;

        public static PlayerPvpDisposition Resolve(int karma, long flagUntil, long now)
        {
            // Positive karma outranks any active flag, and a flag ending exactly at now already
            // counts as Peaceful.
            if (karma > 0)
                return PlayerPvpDisposition.Chaotic;

            return flagUntil > now ? PlayerPvpDisposition.Flagged : PlayerPvpDisposition.Peaceful;
        }

        public static bool CanAttack(PlayerPvpDisposition target, bool forceAttack)
        {
            return forceAttack || target != PlayerPvpDisposition.Peaceful;
        }

        public static bool CanDropOnDeath(int karma, int pkKills)
        {
            // With SAFE_PK_KILLS at 5, only a player with positive karma and six or more PK kills
            // can drop items.
            return karma > 0 && pkKills > SAFE_PK_KILLS;
        }

        public static bool ApplyKill(SaveData.DataStorage.PlayerStatusProgress attacker, PlayerPvpDisposition victim)
        {
            if (attacker == null || victim == PlayerPvpDisposition.Chaotic)
                return false;

            if (victim == PlayerPvpDisposition.Peaceful)
            {
                attacker.pkKills = Increment(attacker.pkKills);
                // The gain uses the already incremented count and long arithmetic: karma 0 with 2
                // prior kills gives pkKills 3 and karma 720.
                attacker.karma = (int)Math.Min(int.MaxValue, (long)Math.Max(0, attacker.karma) + KarmaGain(attacker.pkKills));
                return true;
            }

            if (victim == PlayerPvpDisposition.Flagged)
            {
                attacker.pvpKills = Increment(attacker.pvpKills);
                return true;
            }

            return false;
        }

        public static int KarmaGain(int pkKills)
        {
            return (int)Math.Min(int.MaxValue, MIN_KARMA_GAIN * (long)Math.Max(1, pkKills));
        }

        public static int Increment(int value)
        {
            // Saturates at int.MaxValue instead of wrapping, and negative inputs restart at 1.
            if (value >= MAX_KARMA_GAIN)
                return MAX_KARMA_GAIN;

            return Math.Max(0, value) + 1;
        }

        public static int ReduceKarmaOnDeath(int karma)
        {
            // Removes a quarter of karma but at least 240: 1000 drops to 750, 500 to 260, and 100
            // to 0.
            return Math.Max(0, karma - Math.Max(MIN_DEATH_KARMA_REDUCTION, karma / 4));
        }

        public static int ReduceKarma(int karma, int exp)
        {
            return exp > 0 ? Math.Max(0, karma - exp) : karma;
        }
    }
}
