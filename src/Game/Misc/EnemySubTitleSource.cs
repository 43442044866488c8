/*
 * Supplies the subtitle shown under an enemy's name, chosen from the monster grade of the
 * EnemyStatus found on this object or one of its parents; normal enemies get an empty subtitle.
 */
using Enemy;
using EnemyHelper = Enemy.EnemyHelper;
using UnityEngine;

namespace Game.Misc
{
    public sealed class EnemySubTitleSource : MonoBehaviour, ISubTitleSource
    {
        private EnemyStatus _status;
        private EnemyStatus Status
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed component as null, so the
                // parent lookup runs again after the cached status is destroyed.
                if (_status == null)
                {
                    _status = GetComponentInParent<EnemyStatus>();
                }

                return _status;
            }
        }

        public string GetSubTitle()
        {
            // Status must resolve to a component somewhere in the parent chain before this is
            // called.
            switch (Status.monsterGrade)
            {
                case EnemyHelper.MonsterGrade.Normal:
                    {
                        return string.Empty;
                    }
                case EnemyHelper.MonsterGrade.X2:
                    {
                        return "X2";
                    }
                case EnemyHelper.MonsterGrade.X4:
                    {
                        return "X4";
                    }
                case EnemyHelper.MonsterGrade.Leader:
                    {
                        return "Leader";
                    }
                case EnemyHelper.MonsterGrade.RaidBoss:
                    {
                        return "RaidBoss";
                    }
            }

            // Any grade not listed above also yields an empty subtitle.
            return string.Empty;
        }

    }
}
