/*
 * A player's damage record against one mob: total damage, the times of the first and latest hit,
 * and the party id held at the first hit, compared field by field for PurrNet.
 */
using PurrNet;
using PurrNet.Packing;

namespace Server.Party
{
    public struct MobDamageContribution : IPurrEquatable<MobDamageContribution>
    {
        public long Damage;
        public float FirstDamageAt;
        public float LastDamageAt;
        public uint PartyIdAtFirstDamage;

        public bool PurrEquals(MobDamageContribution other)
        {
            return other.Damage == Damage && other.FirstDamageAt == FirstDamageAt && other.LastDamageAt == LastDamageAt && other.PartyIdAtFirstDamage == PartyIdAtFirstDamage;
        }
    }
}
