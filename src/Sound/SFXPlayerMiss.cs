/*
 * Five numbered player attack-miss sound variants, valued 0 to 4.
 */
namespace Sound
{
    public enum SFXPlayerMiss
    {
        AttackMiss1,
        AttackMiss2,
        AttackMiss3,
        AttackMiss4,
        AttackMiss5
    }
}
