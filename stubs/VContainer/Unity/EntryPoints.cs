// Stands in for VContainer.Unity's entry point interfaces: IInitializable, IStartable, ITickable.
namespace VContainer.Unity
{
    /// <summary>Called once when the LifetimeScope has built its container.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Called once after every IInitializable of the scope, still inside Build.</summary>
    public interface IStartable
    {
        void Start();
    }

    /// <summary>Called every frame, before the MonoBehaviours' Update, while the scope lives.</summary>
    public interface ITickable
    {
        void Tick();
    }
}
