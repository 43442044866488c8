/*
 * Bottle-use sounds by size: small, medium and big.
 */
namespace Sound
{
    public enum SFXUsedBottle
    {
        BottleSmall,
        BottleMedium,
        BottleBig
    }
}
