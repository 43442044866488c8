/*
 * Declares a sealed player-side type that adds nothing to DataSkill.
 */
namespace Player.Controller {
    public sealed class PlayerSkillData : DataSkill {
    }
}
