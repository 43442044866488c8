/*
 * Builds a saved PlayerStatusProgress and turns it into a StatusSnapshot with
 * PlayerStateSnapshotProtocol.BuildStatus and a sequence number. The snapshot goes through the
 * packers either whole or as a delta against the previous snapshot, and the result is applied to a
 * freshly defaulted client status. Equality is judged by comparing the JSON of the saved status
 * with the JSON of the client status, so any field that BuildStatus or Apply drops shows up as a
 * mismatch. Skill levels and the sequence rule for staleness are checked on their own.
 */
using Game.Locations;
using Newtonsoft.Json;
using PurrNet.Packing;
using SaveData.DataStorage;
using Server;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // The server sends the owner's saved status as a snapshot; the client applies it to its own progress.
    public class PlayerStateSnapshotTests
    {
        /// <summary>
        /// Every field is set away from its InitializeDefault value, including a negative karma, a
        /// fractional experience cap and two skills. A field lost anywhere on the way would
        /// therefore change the JSON compared later.
        /// </summary>
        private static PlayerStatusProgress SavedStatus()
        {
            var status = new PlayerStatusProgress();
            status.InitializeDefault();
            status.playerLevel = 12;
            status.currentHp = 75;
            status.currentHpMax = 140;
            status.currentMp = 30;
            status.currentMpMax = 60;
            status.currentExp = 900;
            status.currentExpMax = 1200.5f;
            status.currentSp = 42;
            status.karma = -5;
            status.pvpKills = 3;
            status.pvpFlagUntilUnixSeconds = 1_800_000_000L;
            status.levelAtk = 2;
            status.levelCriticalRate = 1.5f;
            status.currentLocation = LocationsType.GludinIsland;
            status.CurrentPosition = new Vector3(10.5f, 2f, -7.25f);
            status.SetSkillLevel(101, 3);
            status.SetSkillLevel(102, 1);
            return status;
        }

        [Fact]
        public void Saved_status_survives_the_snapshot_the_wire_and_the_save_file()
        {
            var saved = SavedStatus();
            // The saved form is JSON, as StatusStorage reads it back.
            saved = JsonConvert.DeserializeObject<PlayerStatusProgress>(JsonConvert.SerializeObject(saved));
            // The sequence 7 rides inside the snapshot and must come back out of the wire
            // unchanged.
            var snapshot = PlayerStateSnapshotProtocol.BuildStatus(saved, 7);

            using var packer = BitPackerPool.Get();
            Packer<StatusSnapshot>.Write(packer, snapshot);
            // One packer holds both the write and the read, so it is rewound before the read
            // starts at the bits just written.
            packer.ResetPosition();
            StatusSnapshot received = default;
            Packer<StatusSnapshot>.Read(packer, ref received);

            var client = new PlayerStatusProgress();
            client.InitializeDefault();
            PlayerStateSnapshotProtocol.Apply(received, client);

            Assert.Equal(7u, received.Sequence);
            // Comparing serialized JSON checks every field at once and ties the client copy to the
            // same form the save file uses.
            Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(client));
            Assert.Equal(3, client.GetSkillLevel(101));
            Assert.True(client.IsSkillLearned(102));
            Assert.Equal(new Vector3(10.5f, 2f, -7.25f), client.CurrentPosition);
        }

        [Fact]
        public void A_later_status_goes_as_a_delta_of_what_changed_through_the_registered_packers()
        {
            var saved = SavedStatus();
            var sent = PlayerStateSnapshotProtocol.BuildStatus(saved, 7);
            saved.currentHp = 40;
            saved.currentExp = 1000;
            saved.SetSkillLevel(101, 4);
            // The two snapshots are one sequence apart and differ only in HP, experience and one
            // skill level, which is all the delta has to carry.
            var next = PlayerStateSnapshotProtocol.BuildStatus(saved, 8);

            using var full = BitPackerPool.Get();
            Packer<StatusSnapshot>.Write(full, next);
            using var delta = BitPackerPool.Get();
            Assert.True(DeltaPacker<StatusSnapshot>.Write(delta, sent, next));
            // The generated packers are the ones in use: a field-by-field delta, not the whole value again.
            Assert.True(Packer<StatusSnapshot>.hasRegisteredWriter);
            // A delta of three changed fields must come to less than half the bits of the full
            // snapshot of the same status.
            Assert.True(delta.lengthInBits < full.lengthInBits / 2);

            delta.ResetPosition();
            StatusSnapshot received = default;
            // The delta read needs the earlier snapshot as its base, and the fields left out of
            // the delta are taken from it.
            DeltaPacker<StatusSnapshot>.Read(delta, sent, ref received);
            var client = new PlayerStatusProgress();
            client.InitializeDefault();
            PlayerStateSnapshotProtocol.Apply(received, client);
            Assert.Equal(8u, received.Sequence);
            Assert.Equal(JsonConvert.SerializeObject(saved), JsonConvert.SerializeObject(client));

            // An unchanged status costs one bit, and the reader keeps the old one.
            using var same = BitPackerPool.Get();
            // Write returns false when nothing changed and leaves a single bit as the marker.
            Assert.False(DeltaPacker<StatusSnapshot>.Write(same, next, next));
            Assert.Equal(1, same.lengthInBits);
            same.ResetPosition();
            StatusSnapshot copy = default;
            DeltaPacker<StatusSnapshot>.Read(same, next, ref copy);
            // With only the unchanged marker to read, the reader keeps the fields of the base
            // snapshot, compared here through its skill levels.
            Assert.Equal(next.SkillLevels, copy.SkillLevels);
        }

        [Fact]
        public void Skill_levels_follow_learning_upgrading_and_forgetting()
        {
            var status = new PlayerStatusProgress();
            status.InitializeDefault();
            // A default status starts at level 1 and reports 0 for a skill it never learned.
            Assert.Equal((1, 0), (status.playerLevel, status.GetSkillLevel(5)));

            status.SetSkillLevel(5, 1);
            // Setting the same skill again overwrites its level instead of adding an entry, so one
            // entry and one learned id remain.
            status.SetSkillLevel(5, 4);
            Assert.Equal(4, status.GetSkillLevel(5));
            Assert.Single(status.skillLevels);
            Assert.Equal(new[] { 5 }, status.learnedSkillIds);

            // Level 0 forgets the skill and also removes it from the learned ids.
            status.SetSkillLevel(5, 0);
            Assert.False(status.IsSkillLearned(5));
            Assert.Empty(status.learnedSkillIds);
        }

        [Fact]
        public void A_repeated_or_older_snapshot_sequence_is_stale()
        {
            // Only a strictly greater sequence counts as newer, so an equal sequence is a repeat.
            Assert.True(PlayerStateSnapshotProtocol.IsNewer(8, 7));
            Assert.False(PlayerStateSnapshotProtocol.IsNewer(7, 7));
            Assert.False(PlayerStateSnapshotProtocol.IsNewer(6, 7));
        }
    }
}
