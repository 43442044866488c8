/*
 * Enemy enums cover animation states, standing or roaming behavior with its move/wait sub-state,
 * nature, and monster grade from Normal 0 through RaidBoss 4. Each enum starts at zero, so the
 * default values are Idle, Standing, MoveToNext, Natural and Normal.
 */
namespace Enemy.EnemyHelper
{
    public enum ControlAnimationState
    {
        Idle,
        Move,
        WaitAttack,
        Attack,
        TakeAtk,
        Death
    }

    public enum EnemyBehavior
    {
        Standing,
        MoveAround
    }

    public enum MoveAroundBehavior
    {
        MoveToNext,
        Waiting
    }

    public enum EnemyNature
    {
        Natural,
        Wild
    }

    public enum MonsterGrade
    {
        /// <summary>Обычный</summary>
        Normal,
        /// <summary>Великолепный</summary>
        X2,
        /// <summary>Изолированный</summary>  
        X4,
        /// <summary>Лидер</summary>
        Leader,
        RaidBoss
    }
}
