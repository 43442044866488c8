/*
 * Maps the parent NpcController's subtype to a fixed role heading shown under the NPC name.
 * Several subtypes share a heading, and any subtype missing from the table shows no subtitle.
 */
using System.Collections.Generic;
using Npc;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Supplies the role heading displayed under an NPC name.
    /// </summary>
    public sealed class NpcSubTitleSource : MonoBehaviour, ISubTitleSource
    {
        /// <summary>
        /// Headings are plain strings, not localization keys; RegularNpc and QuestNpc both show
        /// "Quest", and Trainer and Captain both show "Skill Trainer".
        /// </summary>
        private static readonly Dictionary<NpcController.NpcType, string> TITLES = new()
        {
            { NpcController.NpcType.RegularNpc, "Quest" },
            { NpcController.NpcType.ShopKeeper, "Trader" },
            { NpcController.NpcType.QuestNpc, "Quest" },
            { NpcController.NpcType.Buyer, "Trader" },
            { NpcController.NpcType.Teleport, "Gatekeeper" },
            { NpcController.NpcType.Trainer, "Skill Trainer" },
            { NpcController.NpcType.Trader, "Trader" },
            { NpcController.NpcType.MagicTrader, "Magic Trader" },
            { NpcController.NpcType.Blacksmith, "Blacksmith" },
            { NpcController.NpcType.Guard, "Guard" },
            { NpcController.NpcType.Captain, "Skill Trainer" },
            { NpcController.NpcType.ArmorTrader, "Armor Trader" },
            { NpcController.NpcType.WeaponTrader, "Weapon Trader" },
            { NpcController.NpcType.WarehouseKeeper, "WarehouseKeeper" },
            { NpcController.NpcType.Skipper, "Skipper" }
        };

        private NpcController _npc;

        private NpcController Npc
        {
            get
            {
                if (_npc == null)
                    _npc = GetComponentInParent<NpcController>();
                return _npc;
            }
        }

        public string GetSubTitle()
        {
            return TITLES.TryGetValue(Npc.npcSubType, out string title)
                ? title
                : string.Empty;
        }
    }
}
