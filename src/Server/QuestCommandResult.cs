/*
 * Immutable outcome of a quest command: an accepted flag, a reason string, and two snapshot
 * payload strings, one for quests and one for inventory. Rejected builds the refusal form.
 * PurrEquals compares all four values to meet the IPurrEquatable contract.
 */
using PurrNet.Packing;
using System.Diagnostics.CodeAnalysis;

namespace Server
{
    /// <summary>
    /// Result of an authoritative quest command, carrying quest and inventory snapshot payloads.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Protocol value types must remain open for generated PurrNet packer inspection.")]
    public readonly struct QuestCommandResult : IPurrEquatable<QuestCommandResult>
    {
        public QuestCommandResult(
            bool accepted,
            string reason,
            string questSnapshotPayload,
            string inventorySnapshotPayload)
        {
            Accepted = accepted;
            Reason = reason;
            QuestSnapshotPayload = questSnapshotPayload;
            InventorySnapshotPayload = inventorySnapshotPayload;
        }

        public bool Accepted { get; }
        public string Reason { get; }
        public string QuestSnapshotPayload { get; }
        public string InventorySnapshotPayload { get; }

        /// <summary>
        /// Both payloads are string.Empty rather than null. Two rejections with the same reason
        /// therefore compare equal in PurrEquals, and readers of the payloads get an empty string
        /// instead of null.
        /// </summary>
        public static QuestCommandResult Rejected(string reason)
        {
            return new QuestCommandResult(false, reason, string.Empty, string.Empty);
        }

        public bool PurrEquals(QuestCommandResult other)
        {
            return other.Accepted == Accepted
                && other.Reason == Reason
                && other.QuestSnapshotPayload == QuestSnapshotPayload
                && other.InventorySnapshotPayload == InventorySnapshotPayload;
        }
    }
}
