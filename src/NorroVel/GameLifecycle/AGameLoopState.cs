/*
 * Base state for the game loop: subclasses must implement Enter, while Exit defaults to doing
 * nothing.
 */
namespace NorroVel.GameLifecycle
{
    public abstract class AGameLoopState<T> : AState<T>, IState, IExitableState where T : IStateMachine
    {
        public AGameLoopState(T stateMachine) : base(stateMachine)
        {
        }

        public abstract void Enter();

        public virtual void Exit()
        {
        }
    }
}
