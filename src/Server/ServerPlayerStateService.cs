/*
 * Keeps each connected player's loaded hero state in memory and writes it back through the
 * repository. LoadForPlayerAsync either reuses the cached state or flushes the old hero before
 * loading the new one. Saves come in three kinds: debounced ones that wait 20 seconds, immediate
 * ones that merge into one worker per hero, and flushes that callers can await. Every hero write
 * passes through a per-hero semaphore, so trades, flushes and background saves never overlap for
 * the same hero. Combat logouts keep a hero counted against server capacity until its flush
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Bag;
using Game.Slot.Enum;
using Game.StatusEffects;
using PurrNet;
using SaveData.DataStorage;
using Server.Diagnostics;
using Server.Persistence;
using UnityEngine;
using VContainer;

namespace Server
{
  /// <summary>
  /// 服务器端玩家核心运行状态, 根据每次选择的角色不同而刷新
  /// </summary>
  public sealed partial class ServerPlayerStateService : IDisposable
  
  {
      
    /// <summary>
    /// Keyed by hero id. An entry is removed only after its flush succeeds, and until then it
    /// counts toward HasServerHeroCapacity.
    /// </summary>
    private readonly Dictionary<int, CombatLogout> _combatLogouts = new();
    private readonly Dictionary<PlayerID, ServerPlayerState> _statesByPlayer = new();
    /// <summary>
    /// While a player is in this set, LoadForPlayerAsync neither reuses nor flushes their cached
    /// state, and Clear skips the flush.
    /// </summary>
    private readonly HashSet<PlayerID> _playersDeleting = new();
    /// <summary>
    /// Hero ids that have a SaveStateFireAndForgetAsync worker running. A second request for the
    /// same hero is parked in _pendingSaveStates instead.
    /// </summary>
    private readonly HashSet<int> _savingHeroIds = new();
    /// <summary>
    /// Holds only the newest waiting state per hero; later requests overwrite earlier ones, so one
    /// extra save covers all of them.
    /// </summary>
    private readonly Dictionary<int, ServerPlayerState> _pendingSaveStates = new();
    private readonly Dictionary<int, CancellationTokenSource> _debouncedSaveCancellations = new();
    /// <summary>
    /// Created lazily and kept until Dispose. Each allows one holder, so only one repository write
    /// runs at a time for a hero.
    /// </summary>
    private readonly Dictionary<int, SemaphoreSlim> _saveGatesByHero = new();
    /// <summary>
    /// One in-flight flush per hero. Later FlushPlayerAsync calls share its task instead of
    /// starting another save.
    /// </summary>
    private readonly Dictionary<int, UniTaskCompletionSource<bool>> _flushCompletionsByHero = new();
    private static readonly TimeSpan DebouncedSaveDelay = TimeSpan.FromSeconds(20);
    private readonly IServerPlayerRepository _repository;
    /// <summary>
    /// Set during injection and cleared by Dispose only if it still points to this instance, so a
    /// newer service is never unset.
    /// </summary>
    public static ServerPlayerStateService Current { get; private set; }

    public ServerPlayerStateService(IServerPlayerRepository repository)
    
    {
      _repository = repository;
    }

    [Inject]
    private void BindCurrentInstance()
    
    {
      Current = this;
    }
    public void Dispose()
    {
      // The flush runs before the combat logout sources are failed and the gates are disposed,
      // because SaveStateAsync still needs those gates.
      FlushAllBlocking("service_dispose");
      foreach (CombatLogout logout in _combatLogouts.Values)
        logout.Completion.TrySetResult(false);
      _combatLogouts.Clear();
      foreach (var cancellation in _debouncedSaveCancellations)
      {
        cancellation.Value.Cancel();
        cancellation.Value.Dispose();
      }
      _debouncedSaveCancellations.Clear();
      foreach (SemaphoreSlim gate in _saveGatesByHero.Values) gate.Dispose();
      _saveGatesByHero.Clear();
      _statesByPlayer.Clear();
      if (Current == this)
        Current = null;
    }

    public ServerPlayerState LoadForPlayer(PlayerID player, int heroId, long accountId)
    {
      // Blocks the caller until the async load completes, with ClassType.None and no hero name.
      return LoadForPlayerAsync(player, heroId, accountId, ClassType.None).GetAwaiter().GetResult();
    }

    public async UniTask<ServerPlayerState> LoadForPlayerAsync(PlayerID player, int heroId, long accountId) =>
        await LoadForPlayerAsync(player, heroId, accountId, ClassType.None);

    public async UniTask<ServerPlayerState> LoadForPlayerAsync(PlayerID player, int heroId, long accountId, ClassType classType) =>
        await LoadForPlayerAsync(player, heroId, accountId, classType, string.Empty);

    public async UniTask<ServerPlayerState> LoadForPlayerAsync(PlayerID player, int heroId, long accountId, ClassType classType, string heroName)
    {
      // A non-positive hero id also drops whatever state the player had cached.
      if (heroId <= 0)
      {
        _statesByPlayer.Remove(player);
        ServerAuthorityLog.Reject(player, heroId, "state.load", "invalid_hero_id");
        return null;
      }

      if (_statesByPlayer.TryGetValue(player, out ServerPlayerState existingState) && existingState != null && !_playersDeleting.Contains(player))
      {
        // Same hero and account: the cached state is returned as is and the repository is not
        // touched.
        if (existingState.HeroId == heroId && existingState.AccountId == accountId)
        {
          ServerAuthorityLog.Info(player, heroId, "state.load.begin", "source=memory");
          return existingState;
        }
        ServerAuthorityLog.Info(player, heroId, "state.load.begin", "source=repository hero_switch=true");
        // The previous hero is flushed first so its changes are written before the new hero
        // replaces it. The flush result is ignored and loading goes on regardless.
        await FlushStateAsync(existingState, "hero_switch_or_reload");
      }
      else
      {
        ServerAuthorityLog.Info(player, heroId, "state.load.begin", "source=repository");
      }
      
      ServerHeroStateData heroState = await _repository.LoadHeroStateAsync(accountId, heroId);
      // A load failure also removes any cached entry, so TryGet no longer finds the old hero for
      // this player.
      if (heroState == null)
      {
        _statesByPlayer.Remove(player);
        ServerAuthorityLog.Reject(player, heroId, "state.load", "missing_or_load_failed");
        return null;
      }
      // When default vitals had to be filled in, the repaired record is saved right away. A failed
      // save is only logged and the load still succeeds.
      if (ServerHeroStateFactory.EnsureDefaultVitals(heroState.Status, classType))
      {
        bool repairSaved = await _repository.SaveHeroStateAsync(heroState);
        ServerAuthorityLog.Info(player, heroId, "state.load.repair_default_vitals",
          $"result={(repairSaved ? "saved" : "save_failed")} hp={heroState.Status.currentHp}/{heroState.Status.currentHpMax} mp={heroState.Status.currentMp}/{heroState.Status.currentMpMax}");
      }
      // Metadata is written only when there is a non-blank name or a real class to record.
      if (!string.IsNullOrWhiteSpace(heroName) || classType != ClassType.None)
      {
        await _repository.SaveHeroMetadataAsync(accountId, heroId, heroName, classType);
      }
      // A hero with no statistics record starts from an empty one.
      ServerPlayerStatisticsData statistics = await _repository.LoadPlayerStatisticsAsync(accountId, heroId)
                                              ?? new ServerPlayerStatisticsData();
                                                 
      ServerPlayerState state = new ServerPlayerState(player,
                                        heroState.AccountId,
                                        heroState.HeroId,
                                        heroState.Status,
                                        heroState.Bag,
                                        heroState.Equipment,
                                        heroState.Quest,
                                        heroState.Buff,
                                        heroState.ActionBar, 
                                        statistics);
      if (state.Bag != null)
      {
        BagInventoryHelper.EnsureBagStorage(state.Bag);
      }

      // Offline time is deducted once per load. A true result means durations or lastSaveTime
      // changed, so the hero record is saved again.
      if (ApplyOfflineBuffTime(state.Buff))
      {
        bool buffSaved = await _repository.SaveHeroStateAsync(heroState);
        ServerAuthorityLog.Info(player, heroId, "buff.offline_time",
          $"result={(buffSaved ? "saved" : "save_failed")} effects={state.Buff?.playerStatusEffects?.Count ?? 0}");
      }
      
      // The state is cached only after every repository step, so a failed load leaves no entry
      // behind.
      _statesByPlayer[player] = state;
      ServerAuthorityLog.Info(
          player,
          heroId,
          "state.load.complete",
          $"status={state.Status != null} level={state.Status?.playerLevel ?? 0} hp={state.Status?.currentHp ?? 0}/{state.Status?.currentHpMax ?? 0} mp={state.Status?.currentMp ?? 0}/{state.Status?.currentMpMax ?? 0} bag={state.Bag != null} equipment={state.Equipment != null} quest={state.Quest != null} buff={state.Buff != null} location={state.Status?.currentLocation} position={FormatPosition(state.Status?.CurrentPosition ?? Vector3.zero)}");
      return state;
    }
    private static string FormatPosition(Vector3 position)
    {
      return $"({position.x:0.##},{position.y:0.##},{position.z:0.##})";
    }
    /// <summary>
    /// Heroes still in combat logout are added to the live hero count, so a player held in combat
    /// logout keeps using a slot.
    /// </summary>
    internal bool HasServerHeroCapacity => HeroIdentity.ServerHeroCount + _combatLogouts.Count < HeroIdentity.MAX_SERVER_HEROES;
    internal bool BeginCombatLogout(PlayerID player, int heroId)
    {
      // Refused if the hero is not this player's loaded hero, if a logout for the hero already
      // exists, or if the table is full.
      if (heroId <= 0 || !TryGet(player, heroId, out _) || _combatLogouts.ContainsKey(heroId) || _combatLogouts.Count >= HeroIdentity.MAX_SERVER_HEROES)
        return false;
      _combatLogouts.Add(heroId, new CombatLogout { Player = player });
      return true;
    }

    internal UniTask<bool> WaitForCombatLogoutAsync(int heroId)
    {
      if (!_combatLogouts.TryGetValue(heroId, out CombatLogout logout)) return UniTask.FromResult(true);
      // Finished means an earlier attempt failed but left the entry in place, because success
      // removes it. Waiting on a Finished entry therefore starts a new attempt.
      return logout.Finished ? FinishCombatLogoutAsync(heroId) : logout.Completion.Task;
    }

    internal async UniTask<bool> FinishCombatLogoutAsync(int heroId)
    {
      if (!_combatLogouts.TryGetValue(heroId, out CombatLogout logout)) return true;
      // A concurrent caller joins the running attempt instead of flushing again.
      if (logout.Finishing) return await logout.Completion.Task;
      // The old completion source has already been set, so a retry needs a fresh one for its
      // waiters.
      if (logout.Finished) logout.Completion = new UniTaskCompletionSource<bool>();
      logout.Finishing = true;
      bool saved = false;
      try
      {
        saved = await FlushPlayerAsync(logout.Player, "combat_logout", heroId);
        if (saved)
        {
          // The state was just flushed, so it is cleared without a second flush.
          Clear(logout.Player, false);
          _combatLogouts.Remove(heroId);
        }
        return saved;
      }
      catch (Exception exception)
      {
        Debug.LogException(exception);
        return false;
      }
      finally
      {
        logout.Finishing = false;
        logout.Finished = true;
        // Set in finally so waiters are released even when the flush throws. On failure they get
        // false and the entry stays for a retry.
        logout.Completion.TrySetResult(saved);
      }
    }

    sealed class CombatLogout
    {
      public PlayerID Player;
      public UniTaskCompletionSource<bool> Completion = new();
      public bool Finishing;
      public bool Finished;
    }
    
    public bool TryGet(PlayerID player, out ServerPlayerState state)
    {
      return _statesByPlayer.TryGetValue(player, out state);
    }

    public bool TryGet(PlayerID player, int heroId, out ServerPlayerState state)
    {
      // A player whose cached state belongs to another hero is reported as missing.
      if (_statesByPlayer.TryGetValue(player, out state) && state.HeroId == heroId) return true;
      state = null;
      return false;
    }

    /// <summary>
    /// Linear scan over all loaded players that returns the first match. An accountId of 0 or less
    /// matches any account.
    /// </summary>
    public bool TryGetByHero(int heroId, long accountId, out ServerPlayerState state)
    {
      foreach (KeyValuePair<PlayerID, ServerPlayerState> item in _statesByPlayer)
      {
        state = item.Value;
        if (state != null && state.HeroId == heroId && (accountId <= 0 || state.AccountId == accountId)) return true;
      }
      state = null;
      return false;
    }
    
    public bool TrySave(PlayerID player, int heroId)
    {
      if (!TryGet(player, heroId, out ServerPlayerState state))
      {
        ServerAuthorityLog.Reject(player, heroId, "state.save", "missing_state");
        return false;
      }
      // The save is delayed rather than written now, so repeated changes within the delay lead to
      // fewer writes.
      QueueDebouncedSave(state, "dirty");
      return true;
    }

    private async UniTaskVoid DebouncedSaveAsync(
      ServerPlayerState state,
      string reason,
      CancellationToken cancellationToken)
    {
      try
      {
        // Realtime delay, so the 20 seconds are not affected by time scale. Cancellation here
        // means a flush or a newer request took over, and nothing is saved.
        await UniTask.Delay(DebouncedSaveDelay, DelayType.Realtime, cancellationToken: cancellationToken);
      }
      catch (OperationCanceledException)
      {
        return;
      }

      if (state == null || cancellationToken.IsCancellationRequested)
      {
        return;
      }

      // The token entry is removed before saving, so CancelDebouncedSave will not cancel and
      // dispose a timer that has already fired.
      _debouncedSaveCancellations.Remove(state.HeroId);
      QueueImmediateSave(state, reason);
    }

    private void QueueImmediateSave(ServerPlayerState state, string reason)
    {
      if (state == null)
      {
        return;
      }

      // HashSet.Add returns false when a worker is already running for this hero. In that case the
      // state is parked for the worker to pick up after its current save.
      if (_savingHeroIds.Add(state.HeroId))
      {
        SaveStateFireAndForgetAsync(state).Forget();
        ServerAuthorityLog.Info(
            state.Player,
            state.HeroId,
            "state.save",
            "result=queued reason=" + reason);
        return;
      }

      _pendingSaveStates[state.HeroId] = state;
      ServerAuthorityLog.Info(
          state.Player,
          state.HeroId,
          "state.save",
          "result=coalesced reason=" + reason);
    }
    
    public async UniTask<bool> SaveStateAsync(ServerPlayerState state)
    {
      // States without a positive hero and account id are rejected without a write.
      if (state == null || state.HeroId <= 0 || state.AccountId <= 0)
      {
        return false;
      }

      if (!_saveGatesByHero.TryGetValue(state.HeroId, out SemaphoreSlim saveGate))
      {
        saveGate = new SemaphoreSlim(1, 1);
        _saveGatesByHero[state.HeroId] = saveGate;
      }

      await saveGate.WaitAsync();
      try
      {
        return await SaveStateUnderGateAsync(state);
      }
      finally
      {
        saveGate.Release();
      }
    }

    public async UniTask<bool> SavePlayerTradeAsync(PlayerID firstPlayer, BagProgress firstBag, PlayerID secondPlayer, BagProgress secondBag)
    {
      // Refused for a self-trade, a null bag, a player with no loaded state, or two players on the
      // same hero.
      if (firstPlayer == secondPlayer || firstBag == null || secondBag == null || !TryGet(firstPlayer, out ServerPlayerState firstState) || !TryGet(secondPlayer, out ServerPlayerState secondState) || firstState.HeroId == secondState.HeroId) return false;
      // Pending debounced saves for both heroes are cancelled, so a timer started before the trade
      // does not fire on its own later.
      CancelDebouncedSave(firstState.HeroId); CancelDebouncedSave(secondState.HeroId);
      // Gates are always taken in ascending hero id order, so two trades between the same heroes
      // cannot each hold one gate and wait for the other. For heroes 7 and 3, gate 3 is taken
      // first, then gate 7.
      bool firstIsLower = firstState.HeroId < secondState.HeroId;
      SemaphoreSlim lowerGate = GetOrCreateSaveGate(firstIsLower ? firstState.HeroId : secondState.HeroId), upperGate = GetOrCreateSaveGate(firstIsLower ? secondState.HeroId : firstState.HeroId);
      await lowerGate.WaitAsync();
      try
      {
        await upperGate.WaitAsync();
        try
        {
          var transaction = new ServerPlayerTradeSaveData(firstState.AccountId, firstState.HeroId, firstBag, secondState.AccountId, secondState.HeroId, secondBag);
          // Both bags go to the repository in one call. The in-memory inventories change only
          // after that write succeeds, so a failed trade leaves memory unchanged.
          if (!await _repository.SavePlayerTradeAsync(transaction)) return false;
          firstState.SetInventory(firstBag); secondState.SetInventory(secondBag);
          return true;
        }
        finally { upperGate.Release(); }
      }
      finally { lowerGate.Release(); }
    }

    private SemaphoreSlim GetOrCreateSaveGate(int heroId)
    {
      if (_saveGatesByHero.TryGetValue(heroId, out SemaphoreSlim gate)) return gate;
      gate = new SemaphoreSlim(1, 1); _saveGatesByHero[heroId] = gate; return gate;
    }

    private async UniTask<bool> SaveStateUnderGateAsync(ServerPlayerState state)
    {
      // Statistics are not part of this record; SaveStatisticsAsync writes them separately.
      var heroState = new ServerHeroStateData(state.AccountId, state.HeroId, state.Status, state.Bag, state.Equipment, state.Quest, state.Buff, state.ActionBar);
      return await _repository.SaveHeroStateAsync(heroState);
    }
    
    public void RegisterMobKill(PlayerID player, int heroId, int expGained)
    {
      // Kills and deaths for a hero that is not loaded for this player are dropped without notice.
      if (TryGet(player, heroId, out var state))
        state.AddMobKill(expGained);
    }

    public void RegisterPlayerKill(PlayerID player, int heroId)
    {
      if (TryGet(player, heroId, out var state))
        state.AddPlayerKill();
    }

    public void RegisterDeath(PlayerID player, int heroId)
    {
      if (TryGet(player, heroId, out var state))
        state.AddDeath();
    }

    public void RegisterSuspiciousEvent(PlayerID player, int heroId, string operation, string reason)
    {
      // With a non-positive or mismatched hero id, the event goes to whatever hero the player has
      // loaded.
      if (heroId > 0 && TryGet(player, heroId, out var state))
      {
        state.AddSuspiciousEvent(operation, reason);
        return;
      }

      if (TryGet(player, out state))
        state.AddSuspiciousEvent(operation, reason);
    }

    private async UniTask<bool> SaveStatisticsAsync(ServerPlayerState state)
    {
      ServerPlayerStatisticsFlushData flushData = state?.BuildStatisticsFlush();

      // A null flush result is counted as success, since there is nothing to write.
      if (flushData == null)
      {
        return true;
      }
      
      bool saved = await _repository.SavePlayerStatisticsAsync(flushData);
      if (saved)
      {
        // Marked as flushed only after a successful write, so failed statistics stay pending for
        // the next save.
        state.MarkStatisticsFlushed();
      }

      return saved;
    }

    public UniTask<bool> FlushPlayerAsync(PlayerID player, string reason) => FlushPlayerAsync(player, reason, 0);
    public UniTask<bool> FlushPlayerAsync(PlayerID player, string reason, int heroId)
    {
      // The hero id argument lets a combat logout join an ongoing flush for that hero, even when
      // the player's cached state has changed.
      if (heroId > 0 && _flushCompletionsByHero.TryGetValue(heroId, out UniTaskCompletionSource<bool> existing))
        return existing.Task;
      // A player with nothing cached has nothing to lose, so the result is success.
      if (!_statesByPlayer.TryGetValue(player, out ServerPlayerState state))
        return UniTask.FromResult(true);
      if (_flushCompletionsByHero.TryGetValue(state.HeroId, out UniTaskCompletionSource<bool> trackedCompletion))
        return trackedCompletion.Task;
      var completion = new UniTaskCompletionSource<bool>();
      // The completion is registered before the flush starts, so callers arriving during the flush
      // share it.
      _flushCompletionsByHero[state.HeroId] = completion;
      FlushPlayerTrackedAsync(state, reason, completion).Forget();
      return completion.Task;
    }

    private async UniTaskVoid FlushPlayerTrackedAsync(
      ServerPlayerState state,
      string reason,
      UniTaskCompletionSource<bool> completion)
    {
      try
      {
        completion.TrySetResult(await FlushStateAsync(state, reason));
      }
      catch (Exception exception)
      {
        ServerAuthorityLog.Error(
            state.Player,
            state.HeroId,
            "state.flush",
            "result=exception reason=" + reason + " errorType=" + exception.GetType().Name);
        completion.TrySetResult(false);
      }
      finally
      {
        // The entry is removed only if it is still this flush's own source, so a newer flush's
        // entry is not removed.
        if (_flushCompletionsByHero.TryGetValue(state.HeroId, out UniTaskCompletionSource<bool> active)
            && ReferenceEquals(active, completion))
          _flushCompletionsByHero.Remove(state.HeroId);
      }
    }

    public async UniTask FlushAllAsync(string reason)
    {
      // The values are copied into a list because each await can let other code change the
      // dictionary. Heroes are flushed one after another.
      List<ServerPlayerState> states = new(_statesByPlayer.Values);
      for (int index = 0; index < states.Count; index++)
      {
        await FlushStateAsync(states[index], reason);
      }
    }

    private void FlushAllBlocking(string reason)
    {
      try
      {
        FlushAllAsync(reason).GetAwaiter().GetResult();
      }
      catch (Exception exception)
      {
        // No single player is known here, so the default player and hero 0 are logged.
        ServerAuthorityLog.Error(default, 0, "state.flush_all",
            "result=exception reason=" + reason + " errorType=" + exception.GetType().Name);
      }
    }

    private async UniTask<bool> FlushStateAsync(ServerPlayerState state, string reason)
    {
      if (state == null)
      {
        return true;
      }

      // A flush makes any delayed or merged save for this hero redundant, so both are dropped
      // before the full save.
      CancelDebouncedSave(state.HeroId);
      _pendingSaveStates.Remove(state.HeroId);
      try
      {
        bool stateSaved = await SaveStateAsync(state);
        bool statisticsSaved = await SaveStatisticsAsync(state);
        ServerAuthorityLog.Info(
            state.Player,
            state.HeroId,
            "state.flush",
            $"result={(stateSaved && statisticsSaved ? "saved" : "save_failed")} reason={reason} state={stateSaved} statistics={statisticsSaved}");
        // The flush succeeds only if both the hero state and the statistics were written.
        return stateSaved && statisticsSaved;
      }
      catch (Exception exception)
      {
        ServerAuthorityLog.Error(
            state.Player,
            state.HeroId,
            "state.flush",
            "result=exception reason=" + reason + " errorType=" + exception.GetType().Name);
        return false;
      }
    }

    private void CancelDebouncedSave(int heroId)
    {
      // Having no timer for the hero is normal, and nothing happens.
      if (!_debouncedSaveCancellations.Remove(heroId, out CancellationTokenSource cancellation))
      {
        return;
      }

      cancellation.Cancel();
      cancellation.Dispose();
    }

    private async UniTaskVoid SaveStateFireAndForgetAsync(ServerPlayerState state)
    {
      try
      {
        // Repeats while requests keep arriving. For example, if requests B and then C come in
        // while A is saving, C replaces B in the pending slot, so the next loop saves C and B is
        // never written separately.
        while (state != null)
        {
          PlayerID player = state.Player;
          int heroId = state.HeroId;
          try
          {
            bool saved = await SaveStateAsync(state);
            bool statisticsSaved = await SaveStatisticsAsync(state);
            ServerAuthorityLog.Info(
                player,
                heroId,
                "state.save",
                "result=" + (saved ? "saved" : "save_failed") +
                " statistics=" + (statisticsSaved ? "saved" : "save_failed"));
          }
          catch (Exception exception)
          {
            ServerAuthorityLog.Error(
                player,
                heroId,
                "state.save",
                "result=exception errorType=" + exception.GetType().Name);
          }

          // If nothing is waiting, the hero is released so the next QueueImmediateSave starts a
          // new worker. Otherwise the loop goes on with the waiting state.
          if (!_pendingSaveStates.Remove(heroId, out state))
          {
            _savingHeroIds.Remove(heroId);
            return;
          }
        }
      }
      finally
      {
        // Releases the hero if the loop stops early while still holding a state.
        if (state != null)
        {
          _savingHeroIds.Remove(state.HeroId);
        }
      }
    }

    public void Clear(PlayerID player, bool flush = true)
    {
      if (flush && _statesByPlayer.TryGetValue(player, out ServerPlayerState state) && !_playersDeleting.Contains(player))
      {
        // The flush is started but not awaited, and it keeps its own reference to the state. The
        // dictionary entry is removed immediately, whether or not the write has finished.
        FlushStateAsync(state, "player_left_or_reselected").Forget();
      }

      _statesByPlayer.Remove(player);
      ServerAuthorityLog.Info(player, 0, "state.clear",
          "reason=player_left_or_reselected flush=" + (flush ? "async" : "already_completed"));
    }

    internal void MarkPlayerDeleting(PlayerID player) => _playersDeleting.Add(player);
    internal void UnmarkPlayerDeleting(PlayerID player) => _playersDeleting.Remove(player);
    internal void ClearRuntimeStateWithoutSave(PlayerID player)
    {
      // Only the pending timer is cancelled. A merged save already waiting in _pendingSaveStates,
      // or a save in progress, is not stopped here.
      if (_statesByPlayer.TryGetValue(player, out ServerPlayerState state)) CancelDebouncedSave(state.HeroId);
      _statesByPlayer.Remove(player);
    }

    /// <summary>
    /// 根据服务器登出时间与上线时间计算离线时间，并对效果剩余时间进行扣减。
    /// 过期效果会在统一扣减中被清理。
    /// </summary>
    private static bool ApplyOfflineBuffTime(BuffProgress buff)
    {
      // Skipped when there are no effects or no save time on record.
      if (buff?.playerStatusEffects == null || buff.lastSaveTime <= 0)
        return false;

      long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
      // Both values are Unix seconds. With lastSaveTime 1000 and now 1090, offlineSeconds is 90,
      // and nothing happens if the clock reads earlier than the save.
      float offlineSeconds = (float)(now - buff.lastSaveTime);
      if (offlineSeconds <= 0f)
        return false;

      bool changed = false;
      // The loop runs backwards so RemoveAt does not shift indexes that are still to be visited.
      for (int i = buff.playerStatusEffects.Count - 1; i >= 0; i--)
      {
        StatusEffectProgress effect = buff.playerStatusEffects[i];
        if (effect == null)
        {
          buff.playerStatusEffects.RemoveAt(i);
          changed = true;
          continue;
        }

        effect.remainingDuration -= offlineSeconds;
        // With 90 seconds offline, an effect with 60 seconds left drops to -30 and is removed,
        // while one with 200 seconds left keeps 110.
        if (effect.remainingDuration <= 0f)
        {
          buff.playerStatusEffects.RemoveAt(i);
        }

        // Any effect that was present counts as a change, so a non-empty list always leads to a
        // save, while an empty list does not.
        changed = true;
      }

      // 只有实际扣减了效果时间才覆盖 lastSaveTime，避免反复叠加离线时间。
      if (changed)
      {
        buff.lastSaveTime = now;
      }

      return changed;
    }
  }
}
