/*
 * Enemy sound IDs in three blocks: five generic hits, then one crit sound and one idle sound per
 * enemy kind, with both per-enemy blocks in the same creature order.
 */
namespace Sound
{
    public enum SFXDamageEnemy
    {
        /// <summary>
        /// Generic hits take values 0 to 4.
        /// </summary>
        EnemyHit1,
        EnemyHit2,
        EnemyHit3,
        EnemyHit4,
        EnemyHit5,
        /// <summary>
        /// Crit sounds run from 5 to 25, one for each of 21 creature kinds.
        /// </summary>
        EnemyCritBabyWolf,
        EnemyCritBabyOrc,
        EnemyCritDangerousPlant,
        EnemyCritDangerousSprout,
        EnemyCritPoisonousPlant,
        EnemyCritPoisonousSprout,
        EnemyCritWeedPlant,
        EnemyCritEvilPlant,
        EnemyCritWeedSprout,
        EnemyCritEvilSprout,
        EnemyCritEarthenRaptor,
        EnemyCritMountainRaptor,
        EnemyCritForestRaptor,
        EnemyCritYoungEarthenRaptor,
        EnemyCritYoungMountainRaptor,
        EnemyCritYoungForestRaptor,
        EnemyCritRedDragon,
        EnemyCritGhost,
        EnemyCritGolemBone,
        EnemyCritGolemClay,
        EnemyCritGolemStone,
        /// <summary>
        /// Idle sounds run from 26 to 46 in the crit block's order, so each idle value is its crit
        /// value plus 21; for example, BabyWolf is 5 for crit and 26 for idle.
        /// </summary>
        EnemyIdleBabyWolf,
        EnemyIdleBabyOrc,
        EnemyIdleDangerousPlant,
        EnemyIdleDangerousSprout,
        EnemyIdlePoisonousPlant,
        EnemyIdlePoisonousSprout,
        EnemyIdleWeedPlant,
        EnemyIdleEvilPlant,
        EnemyIdleWeedSprout,
        EnemyIdleEvilSprout,
        EnemyIdleEarthenRaptor,
        EnemyIdleMountainRaptor,
        EnemyIdleForestRaptor,
        EnemyIdleYoungEarthenRaptor,
        EnemyIdleYoungMountainRaptor,
        EnemyIdleYoungForestRaptor,
        EnemyIdleRedDragon,
        EnemyIdleGhost,
        EnemyIdleGolemBone,
        EnemyIdleGolemClay,
        EnemyIdleGolemStone
    }
}
