/*
 * Skill-cast sound IDs: ten Magician casts valued 0 to 9, followed by ten Swordman casts valued 10
 * to 19, numbered by declaration order.
 */
namespace Sound
{
    public enum SFXCastSkill
    {
        MagicianCast1,
        MagicianCast2,
        MagicianCast3,
        MagicianCast4,
        MagicianCast5,
        MagicianCast6,
        MagicianCast7,
        MagicianCast8,
        MagicianCast9,
        MagicianCast10,
        SwordmanCast1,
        SwordmanCast2,
        SwordmanCast3,
        SwordmanCast4,
        SwordmanCast5,
        SwordmanCast6,
        SwordmanCast7,
        SwordmanCast8,
        SwordmanCast9,
        SwordmanCast10
    }
}
