/*
 * Holds the owning state machine, fixed at construction, so subclass states can reach it.
 */
namespace NorroVel.GameLifecycle
{
    public abstract class AState<TStateMachine> where TStateMachine : IStateMachine
    {
        protected TStateMachine StateMachine { get; }

        public AState(TStateMachine stateMachine)
        {
            StateMachine = stateMachine;
        }
    }
}
