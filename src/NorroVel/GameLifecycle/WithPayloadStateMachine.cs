/*
 * State-machine contracts: every state can Exit, and a state enters either with no argument or
 * with a typed payload. A progress machine adds a Progress value.
 */
namespace NorroVel.GameLifecycle
{
    public interface IProgressStateMachine<TProgress> : IStateMachine
    {
        TProgress Progress { get; }
    }

    public interface IState : IExitableState
    {
        void Enter();
    }

    public interface IPayloadState<TPayload> : IExitableState
    {
        void Enter(TPayload payload);
    }

    public interface IExitableState
    {
        void Exit();
    }
}
