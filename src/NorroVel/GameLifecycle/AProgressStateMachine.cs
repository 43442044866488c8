/*
 * A state machine that also carries a settable progress value of type TProgress.
 */
namespace NorroVel.GameLifecycle
{
    public abstract class AProgressStateMachine<TProgress> : AStateMachine, IProgressStateMachine<TProgress>
    {
        public TProgress Progress { get; set; }
    }
}
