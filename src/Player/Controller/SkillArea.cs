using UnityEngine;

namespace Player.Controller {
    /// <summary>
    /// gizmotos for chi so va pham vi dien tich skill
    /// </summary>
    public class SkillArea : MonoBehaviour {
        public bool showRadiusSkill;
        public float radiusSkill;


        /// <summary>
        /// Draws only in the editor, as a half-transparent red sphere of radiusSkill around this
        /// object.
        /// </summary>
        private void OnDrawGizmos() {
            if (!showRadiusSkill) {
                return;
            }
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawSphere(transform.position, radiusSkill);
        }
    }
}
