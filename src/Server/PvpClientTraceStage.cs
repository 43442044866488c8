/*
 * Stages of a client PvP trace; Count comes after the last stage, so its value, 11, equals the
 * number of stages.
 */
namespace Server
{
    public enum PvpClientTraceStage
    {
        Selection,
        Animation,
        AnimationRequest,
        AutoAttackRequest,
        AutoAttackSent,
        SkillRequest,
        SkillSent,
        HitReceived,
        HitEffect,
        AnimationBlocked,
        SkillBlocked,
        Count
    }

}
