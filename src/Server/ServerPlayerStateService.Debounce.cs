using System.Threading;
using Cysharp.Threading.Tasks;

namespace Server
{
  public sealed partial class ServerPlayerStateService
  {
    /// <summary>
    /// Starts the hero's delayed save unless one is already pending. A request that arrives while
    /// the timer runs is folded into it, since the timer saves the same state object when it fires.
    /// </summary>
    private void QueueDebouncedSave(ServerPlayerState state, string reason)
    {
      if (state == null || _debouncedSaveCancellations.ContainsKey(state.HeroId))
      {
        return;
      }

      var cancellation = new CancellationTokenSource();
      _debouncedSaveCancellations[state.HeroId] = cancellation;
      DebouncedSaveAsync(state, reason, cancellation.Token).Forget();
    }
  }
}
