/*
 * Player damage sound IDs by class: Swordman and Magician normal and crit hits, then ten skill
 * sounds per class, all numbered by declaration order.
 */
namespace Sound
{
    public enum SFXPlayerDamage
    {
        SwordmanDamage1,
        SwordmanDamage2,
        SwordmanDamage3,
        SwordmanDamage4,
        SwordmanDamage5,
        SwordmanDamageCrit1,
        SwordmanDamageCrit2,
        SwordmanDamageCrit3,
        SwordmanDamageCrit4,
        SwordmanDamageCrit5,
        /// <summary>
        /// Magician has three normal and four crit hits, so its block spans 10 to 16.
        /// </summary>
        MagicianDamage1,
        MagicianDamage2,
        MagicianDamage3,
        MagicianDamageCrit1,
        MagicianDamageCrit2,
        MagicianDamageCrit3,
        MagicianDamageCrit4,
        /// <summary>
        /// Skill sounds run from 17 to 26 for Swordman and from 27 to 36 for Magician.
        /// </summary>
        SwordmanSkill1,
        SwordmanSkill2,
        SwordmanSkill3,
        SwordmanSkill4,
        SwordmanSkill5,
        SwordmanSkill6,
        SwordmanSkill7,
        SwordmanSkill8,
        SwordmanSkill9,
        SwordmanSkill10,
        MagicianSkill1,
        MagicianSkill2,
        MagicianSkill3,
        MagicianSkill4,
        MagicianSkill5,
        MagicianSkill6,
        MagicianSkill7,
        MagicianSkill8,
        MagicianSkill9,
        MagicianSkill10

    }
}
