// Stand-in for PurrNet's NetworkModule: the base of a NetworkManager's modules (players, scenes,
// scene players). Generated code registers a packer for lists of it.
namespace PurrNet
{
    public abstract class NetworkModule
    {
        protected NetworkModule(NetworkManager manager)
        {
            this.manager = manager;
        }

        /// <summary>The manager the module belongs to.</summary>
        internal NetworkManager manager { get; }
    }
}
