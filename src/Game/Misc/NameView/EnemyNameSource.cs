/*
 * Builds an enemy's overhead name by wrapping EnemyStatus's name on both sides with a relation
 * sign chosen from the EnemyController's nature.
 */
using UnityEngine;
using NorroVel.Localizations;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Builds an enemy overhead name from the shared relation sign settings and
    /// the replicated <see cref="EnemyStatus"/>.
    /// </summary>
    public sealed class EnemyNameSource : MonoBehaviour, INameSource
    {
        private const string SOCIAL_SIGN_UNICODE = "\uE001";
        private const string AGGRESSIVE_SIGN_UNICODE = "\uE002";
        private const string SOCIAL_SIGN_SPRITE_TAG = "<sprite name=\"TMP_Atlas_multiple_0\">";
        private const string AGGRESSIVE_SIGN_SPRITE_TAG = "<sprite name=\"TMP_Atlas_multiple_2\">";

        [SerializeField] private string _agrSign;
        [SerializeField] private string _socialSign;

        private EnemyStatus _status;
        private EnemyController _controller;

        private EnemyStatus Status
        {
            get
            {
                if (_status == null)
                    _status = GetComponentInParent<EnemyStatus>();
                return _status;
            }
        }

        private EnemyController Controller
        {
            get
            {
                if (_controller == null)
                    _controller = GetComponentInParent<EnemyController>();
                return _controller;
            }
        }

        /// <summary>
        /// Returns empty when either parent component is missing, which the name view treats as
        /// "not ready" and retries. Natural enemies use the social sign and all other natures use
        /// the aggressive one.
        /// </summary>
        public string GetName()
        {
            if (Status == null || Controller == null) return string.Empty;
            string sign = Controller.nature == Enemy.EnemyHelper.EnemyNature.Natural
                ? ResolveRelationSign(_socialSign)
                : ResolveRelationSign(_agrSign);
            return sign + Status.enemyName + sign;
        }

        /// <summary>
        /// Two specific sign strings are swapped for TextMeshPro sprite tags; any other configured
        /// sign, including an empty one, is used as-is.
        /// </summary>
        private static string ResolveRelationSign(string sign)
        {
            return sign switch
            {
                SOCIAL_SIGN_UNICODE => SOCIAL_SIGN_SPRITE_TAG,
                AGGRESSIVE_SIGN_UNICODE => AGGRESSIVE_SIGN_SPRITE_TAG,
                _ => sign,
            };
        }
    }
}
