/*
 * Three numbered hand-damage sound variants, valued 0 to 2.
 */
namespace Sound
{
    public enum SFXDamageHands
    {
        DamageHands1,
        DamageHands2,
        DamageHands3
    }
}
