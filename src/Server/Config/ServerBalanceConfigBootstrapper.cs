/*
 * When the container starts it, hands the injected balance config to ServerBalanceConfigBridge;
 * until Start runs, Current still returns the fallback values.
 */
using VContainer.Unity;

namespace Server.Config
{
    public sealed class ServerBalanceConfigBootstrapper : IStartable
    {
        private readonly IServerBalanceConfig _config;

        public ServerBalanceConfigBootstrapper(IServerBalanceConfig config)
        {
            _config = config;
        }

        public void Start()
        {
            ServerBalanceConfigBridge.Configure(_config);
        }
    }
}
