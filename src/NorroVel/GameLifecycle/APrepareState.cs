/*
 * Base for a prepare state; subclasses must implement both Enter and Exit against their owning
 * machine.
 */
namespace NorroVel.GameLifecycle
{
    public abstract class APrepareState<T> : AState<T>, IState, IExitableState where T : IStateMachine
    {
        public APrepareState(T stateMachine) : base(stateMachine)
        {
        }

        public abstract void Exit();
        public abstract void Enter();
    }
}
