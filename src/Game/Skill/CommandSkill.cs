/*
 * Skill subtype holding a player command type plus flags for combat use and auto-attack
 * interruption.
 */
using Game.Skill.Enum;

namespace Game.Skill
{
    [System.Serializable]
    public class CommandSkill : Skill
    {
        public PlayerCommandType commandType;
        public bool canUseInCombat = false;
        public bool interruptAutoAttack = true;
    }
}
