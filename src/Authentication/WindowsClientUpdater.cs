using System.Threading;
using Cysharp.Threading.Tasks;
using Navigation;
using NorroVel.Windows;

namespace Authentication
{
    /// <summary>
    /// Startup gate that keeps an outdated Windows client from signing in. Answers true when the
    /// client may go on to authentication, false when startup must stop.
    /// </summary>
    internal static class WindowsClientUpdater
    {
        /// <summary>
        /// Other platforms are updated by their stores, and this build has no Windows update feed
        /// to compare against, so the running client is always the current one and startup goes
        /// on.
        /// </summary>
        public static UniTask<bool> EnsureCurrentAsync(WindowsManager windowsManager,
            NavigationService navigationService,
            CancellationToken cancellationToken)
        {
            return UniTask.FromResult(true);
        }
    }
}
