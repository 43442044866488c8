/*
 * Eight numbered enemy-miss sound variants, valued 0 to 7.
 */
namespace Sound
{
    public enum SFXEnemyMiss
    {
        EnemyMiss1,
        EnemyMiss2,
        EnemyMiss3,
        EnemyMiss4,
        EnemyMiss5,
        EnemyMiss6,
        EnemyMiss7,
        EnemyMiss8
    }
}
