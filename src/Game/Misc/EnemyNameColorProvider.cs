/*
 * Colors an enemy's name label from the player's level compared with the enemy's level, then
 * applies the caller's alpha on top.
 */
using Assets.Script.Game;
using UnityEngine;

namespace Game.Misc
{
    public sealed class EnemyNameColorProvider : MonoBehaviour, INameColorProvider
    {
        public Color32 GetColor(float currentAlpha)
        {
            // With no EnemyStatus in the parent chain or no GameManager, the label falls back to
            // plain white.
            if (Status == null || GameManager.I == null)
                return Color.white;

            var color = GameHelper.GetMobNameColor(GameManager.I.PlayerStatus.status.lv, Status.LevelEnemy);
            // Alpha is clamped to 0..1 before it is scaled, so 0.5 becomes byte 127 and 1.7
            // becomes 255.
            color.a = (byte)(Mathf.Clamp01(currentAlpha) * 255f);
            return color;
        }
        private EnemyStatus _status;
        private EnemyStatus Status
        {
            get
            {
                if (_status == null)
                {
                    _status = GetComponentInParent<EnemyStatus>();
                }

                return _status;
            }
        }

    }
}
