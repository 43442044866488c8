/*
 * A progress state machine that also keeps the arguments it was started with; subclasses supply
 * initializing and leaving.
 */
namespace NorroVel.GameLifecycle
{
	public abstract class AGameplayStateMachine<TProgress, TStartArgs> : AProgressStateMachine<TProgress>
    {
        public TStartArgs StartArgs { get; protected set; }
        
        /// <summary>
        /// Overrides should call this base so StartArgs is stored.
        /// </summary>
        public virtual void Start(TStartArgs startArgs)
        {
            StartArgs = startArgs;
        }

        public abstract void Initalize();
        public abstract void Leave();
    }
}
