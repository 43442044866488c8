namespace NorroVel.GameLifecycle
{
    /// <summary>
    /// What a state sees of the machine that owns it: the calls that move it to another state.
    /// </summary>
    public interface IStateMachine
    {
        void Enter<TState>() where TState : class, IState;

        void Enter<TState, TPayload>(TPayload payload) where TState : class, IPayloadState<TPayload>;
    }
}
