/// <summary>
/// Eight control animation states, implicitly numbered 0 (Idle) through 7 (Death).
/// </summary>
public enum ControlAnimationState
{
	Idle,
	Move,
	WaitAttack,
	Attack,
	Cast,
	ActiveSkill,
	TakeAtk,
	Death
}
