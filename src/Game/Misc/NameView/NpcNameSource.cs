/*
 * Resolves an NPC's display name through the localization key built from its parent
 * NpcController's id, for example id 12 gives "npc_12_name".
 */
using NorroVel.Localizations;
using Npc;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Supplies the localized name of an NPC hierarchy.
    /// </summary>
    public sealed class NpcNameSource : MonoBehaviour, INameSource
    {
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

        public string GetName()
        {
            return LocalizationManager.TranslateKey($"npc_{Npc.Id}_name");
        }
    }
}
