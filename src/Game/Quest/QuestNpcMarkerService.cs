/*
 * Decides whether an NPC should carry a quest marker and records which of its quest contacts the
 * player has already seen. Both public methods get the NPC's contacts at the given player level
 * from the resolver. They compare those contacts against the SeenContacts list held by the marker
 * progress, which MarkContactsAsSeen appends to.
 */
using System.Linq;
using SaveData.DataStorage;

namespace Game.Quest
{
    public class QuestNpcMarkerService
    {
        private readonly QuestNpcContactResolver _contactResolver;
        private readonly QuestNpcMarkerProgress _markerProgress;
        public QuestNpcMarkerService(QuestNpcContactResolver contactResolver, QuestNpcMarkerProgress markerProgress)
        {
            _contactResolver = contactResolver;
            _markerProgress = markerProgress;
        }

        /// <summary>
        /// True when at least one contact is missing from the seen list; an NPC with no contacts
        /// yields false.
        /// </summary>
        public bool ShouldShowQuestMarker(int npcId, int playerLevel)
        {
            var contacts = _contactResolver.GetContactsForNpc(npcId, playerLevel);
            return contacts.Any(contact => !IsSeen(contact));
        }

        public bool MarkContactsAsSeen(int npcId, int playerLevel)
        {
            var markerChanged = false;
            var contacts = _contactResolver.GetContactsForNpc(npcId, playerLevel);
            foreach (var contact in contacts)
            {
                // Turn-in contacts are never recorded, so one keeps ShouldShowQuestMarker true for
                // as long as the resolver returns it.
                if (contact != null && contact.Kind == QuestNpcContactKind.TurnIn)
                    continue;

                if (IsSeen(contact))
                    continue;

                _markerProgress.SeenContacts.Add(new SeenQuestNpcContactData
                {
                    QuestId = contact.QuestId,
                    NpcId = contact.NpcId,
                    StepIndex = contact.StepIndex,
                    Kind = contact.Kind
                });
                markerChanged = true;
            }

            return markerChanged;
        }

        /// <summary>
        /// A contact counts as seen only when one entry matches all four of quest, NPC, step index
        /// and kind, so a later step of the same quest shows the marker again.
        /// </summary>
        private bool IsSeen(QuestNpcContact contact)
        {
            var seenContacts = _markerProgress?.SeenContacts;
            if (seenContacts == null)
                return false;

            return seenContacts.Any(seen => seen != null
                                            && seen.QuestId == contact.QuestId
                                            && seen.NpcId == contact.NpcId
                                            && seen.StepIndex == contact.StepIndex
                                            && seen.Kind == contact.Kind);
        }
    }
}
