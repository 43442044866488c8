/*
 * Lifecycle contract with an Init call and a paired Subscribe/Unsubscribe for event hookup.
 */
namespace Assets.Scripts.Map.Interface
{
    public interface ISubscribe
    {
        void Init();
        void Subscribe();
        void Unsubscribe();
    }
}
