/*
 * Holds one connected player's server-side progress (status, bag, equipment, quests, buffs, action
 * bar) and gathers gameplay statistics for periodic saving. Each counter method raises both the
 * running totals in Statistics and a pending delta, and marks the state as changed.
 * BuildStatisticsFlush first adds elapsed play time, then copies the pending delta and the
 * buffered suspicious events into a flush record, or returns null when nothing changed.
 * MarkStatisticsFlushed is meant to follow once that record is stored; it zeroes the delta and
 * clears the buffer, and until it runs the same values are included again.
 */
using System;
using System.Collections.Generic;
using PurrNet.Packing;
using SaveData;
using DataStorage = SaveData.DataStorage;
using Server.Persistence;

namespace Server
{
    public sealed class ServerPlayerState : IPurrEquatable<ServerPlayerState>
    {
        /// <summary>
        /// Caps how many distinct operation/reason pairs are buffered between flushes. Pairs
        /// already in the buffer keep counting once it is full.
        /// </summary>
        private const int MaxBufferedSuspiciousEvents = 64;
        private readonly global::PurrNet.PlayerID _player;
        private readonly long _accountId;
        private readonly int _heroId;
        private DataStorage.PlayerStatusProgress _status;
        private DataStorage.BagProgress _bag;
        private DataStorage.SlotProgress _equipment;
        private DataStorage.QuestProgress _quest;
        private DataStorage.BuffProgress _buff;
        private DataStorage.ActionBarProgress _actionBar;
        private readonly ServerPlayerStatisticsData _statistics;
        private readonly List<ServerSuspiciousEventData> _suspiciousEvents = new List<ServerSuspiciousEventData>(MaxBufferedSuspiciousEvents);
        /// <summary>
        /// Holds only what changed since the last MarkStatisticsFlushed, while _statistics keeps
        /// the running totals for the whole hero.
        /// </summary>
        private readonly ServerPlayerStatisticsData _pendingStatistics = new ServerPlayerStatisticsData();
        /// <summary>
        /// Play-time baseline. It moves forward each time elapsed seconds are added, so each second
        /// is counted once.
        /// </summary>
        private long _sessionStartedAtUnixSeconds;
        /// <summary>
        /// Set by every counter or event change and cleared only by MarkStatisticsFlushed.
        /// BuildStatisticsFlush uses it to decide whether to return null.
        /// </summary>
        private bool _hasPendingStatistics;

        public ServerPlayerState(
            global::PurrNet.PlayerID player,
            long accountId,
            int heroId,
            DataStorage.PlayerStatusProgress status,
            DataStorage.BagProgress bag,
            DataStorage.SlotProgress equipment,
            DataStorage.QuestProgress quest,
            DataStorage.BuffProgress buff,
            DataStorage.ActionBarProgress actionBar,
            ServerPlayerStatisticsData statistics)
        {
            _player = player;
            _accountId = accountId;
            _heroId = heroId;
            Status = status;
            Bag = bag;
            Equipment = equipment;
            Quest = quest;
            Buff = buff;
            ActionBar = actionBar;
            // A null argument becomes a zeroed instance, so the counter methods can increment
            // without null checks.
            _statistics = statistics ?? new ServerPlayerStatisticsData();
            // Play time for this session is counted from construction, not from any earlier value.
            _sessionStartedAtUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public global::PurrNet.PlayerID Player => _player;
        public long AccountId => _accountId;
        public int HeroId => _heroId;

        public DataStorage.PlayerStatusProgress Status
        {
            get => _status;
            private set => _status = value;
        }

        public DataStorage.BagProgress Bag
        {
            get => _bag;
            private set => _bag = value;
        }

        public DataStorage.SlotProgress Equipment
        {
            get => _equipment;
            private set => _equipment = value;
        }

        public DataStorage.QuestProgress Quest
        {
            get => _quest;
            private set => _quest = value;
        }

        public DataStorage.BuffProgress Buff
        {
            get => _buff;
            private set => _buff = value;
        }

        public DataStorage.ActionBarProgress ActionBar
        {
            get => _actionBar;
            private set => _actionBar = value;
        }
        public void SetActionBar(DataStorage.ActionBarProgress actionBar) => ActionBar = actionBar;

        public ServerPlayerStatisticsData Statistics => _statistics;

        public void SetStatus(DataStorage.PlayerStatusProgress status)
        {
            Status = status;
        }

        public void SetInventory(DataStorage.BagProgress bag)
        {
            Bag = bag;
        }

        public void SetEquipment(DataStorage.SlotProgress equipment)
        {
            Equipment = equipment;
        }

        public void SetQuest(DataStorage.QuestProgress quest)
        {
            Quest = quest;
        }

        public void SetBuff(DataStorage.BuffProgress buff)
        {
            Buff = buff;
        }

        public void AddMobKill(int expGained)
        {
            Statistics.MobKills++;
            _pendingStatistics.MobKills++;
            // AddExpGained sets the flag only for positive amounts, so the flag is set again below
            // to make a kill with zero experience still count as a change.
            AddExpGained(expGained);
            _hasPendingStatistics = true;
        }

        public void AddPlayerKill()
        {
            Statistics.PlayerKills++;
            _pendingStatistics.PlayerKills++;
            _hasPendingStatistics = true;
        }

        public void AddDeath()
        {
            Statistics.Deaths++;
            _pendingStatistics.Deaths++;
            _hasPendingStatistics = true;
        }

        public void AddExpGained(int amount)
        {
            // Zero or negative amounts are ignored, so ExpGained never decreases.
            if (amount <= 0)
            {
                return;
            }

            Statistics.ExpGained += amount;
            _pendingStatistics.ExpGained += amount;
            _hasPendingStatistics = true;
        }

        public void AddSuspiciousEvent(string operation, string reason)
        {
            // Null becomes empty before comparison, so a null and an empty string are grouped into
            // the same entry.
            operation = operation ?? string.Empty;
            reason = reason ?? string.Empty;

            // Linear search is bounded by the cap. A repeated pair only increments its Count and
            // does not add a new entry.
            for (int index = 0; index < _suspiciousEvents.Count; index++)
            {
                ServerSuspiciousEventData existing = _suspiciousEvents[index];
                if (existing != null &&
                    string.Equals(existing.Operation, operation, StringComparison.Ordinal) &&
                    string.Equals(existing.Reason, reason, StringComparison.Ordinal))
                {
                    existing.Count++;
                    _hasPendingStatistics = true;
                    return;
                }
            }

            // When the buffer already holds 64 distinct pairs, a new pair is dropped without being
            // recorded.
            if (_suspiciousEvents.Count >= MaxBufferedSuspiciousEvents)
            {
                return;
            }

            _suspiciousEvents.Add(new ServerSuspiciousEventData
            {
                HeroId = HeroId,
                AccountId = AccountId,
                Operation = operation,
                Reason = reason,
                Count = 1
            });
            _hasPendingStatistics = true;
        }

        public ServerPlayerStatisticsFlushData BuildStatisticsFlush()
        {
            // Adds time before the change check. For example, a call 30 seconds after the last
            // accrual adds 30 to both totals and sets the flag, so a flush is returned even with
            // no kills.
            AddElapsedSessionTime();
            if (!_hasPendingStatistics && _suspiciousEvents.Count == 0)
            {
                return null;
            }

            // The pending counters are copied into a new instance, so increments after this call
            // do not change the returned numbers.
            return new ServerPlayerStatisticsFlushData(
                AccountId,
                HeroId,
                new ServerPlayerStatisticsData
                {
                    PlayTimeSeconds = _pendingStatistics.PlayTimeSeconds,
                    MobKills = _pendingStatistics.MobKills,
                    PlayerKills = _pendingStatistics.PlayerKills,
                    Deaths = _pendingStatistics.Deaths,
                    ExpGained = _pendingStatistics.ExpGained
                },
                _suspiciousEvents.ToArray());
        }

        /// <summary>
        /// Clears everything pending, including changes recorded after BuildStatisticsFlush. Call
        /// it only after that flush has been stored.
        /// </summary>
        public void MarkStatisticsFlushed()
        {
            _pendingStatistics.PlayTimeSeconds = 0;
            _pendingStatistics.MobKills = 0;
            _pendingStatistics.PlayerKills = 0;
            _pendingStatistics.Deaths = 0;
            _pendingStatistics.ExpGained = 0;
            _suspiciousEvents.Clear();
            _hasPendingStatistics = false;
        }

        private void AddElapsedSessionTime()
        {
            long nowUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Whole seconds are used. A call within the same second gives 0 and returns without
            // moving the baseline, so the partial second is still counted later. If the clock
            // moved backwards, Math.Max gives 0 and no time accrues until the clock passes the
            // baseline again.
            long elapsedSeconds = Math.Max(0L, nowUnixSeconds - _sessionStartedAtUnixSeconds);
            if (elapsedSeconds <= 0)
            {
                return;
            }

            _sessionStartedAtUnixSeconds = nowUnixSeconds;
            Statistics.PlayTimeSeconds += elapsedSeconds;
            _pendingStatistics.PlayTimeSeconds += elapsedSeconds;
            _hasPendingStatistics = true;
        }
    }
}
