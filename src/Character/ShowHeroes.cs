/*
 * Spawns a lobby preview model for each available hero, lets the player click one, walks the
 * chosen model to its selection spot while the previously chosen one walks back, and reports the
 * choice with a stat snapshot that adds equipped item bonuses to the hero's status. Start waits
 * for a main camera, spawns the models, then waits for storage to be initialised and selects the
 * saved current hero. Clicks go through RequestSelectHero, which keeps only the latest request;
 * ProcessSelectionQueue then runs SelectHero for one request at a time, guarded by
 * _isTransitioning. _spawnedHeroes and _spawnedHeroData are filled together, so one index picks
 * the model, its data, its rest position and its selection position. Reinit waits until spawning
 * and transitions are idle, destroys the models and spawns them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game.Slot;
using Menu;
using Player.Controller;
using Player.Controller.HeroController;
using Player.Controller.PlayerAnimation;
using PurrNet;
using SaveData;
using SaveData.DataStorage;
using UnityEngine;
using VContainer;

namespace Character
{
    internal class ShowHeroes: MonoHelper
    {
        /// <summary>
        /// Walk speed in units per second, scaled by Time.deltaTime, so a 2.5 unit walk takes about
        /// 2 seconds.
        /// </summary>
        private const float PreviewMoveSpeed = 1.25f;
        /// <summary>
        /// Slerp factor per second; at 60 fps each frame turns about 0.2 of the remaining angle.
        /// </summary>
        private const float PreviewTurnSpeed = 12f;
        /// <summary>
        /// Angle in degrees under which a hero counts as facing its path, which ends the
        /// turn-before-walk phase.
        /// </summary>
        private const float PreviewTurnAngleThreshold = 2f;
        /// <summary>
        /// Horizontal distance under which a hero counts as arrived; the same value ends the walk
        /// loop and fires the arrival callback.
        /// </summary>
        private const float PreviewSelectionMarkerDistance = 0.1f;
        private const float LobbyCameraFieldOfView = 60f;
        /// <summary>
        /// Fixed camera pose that ApplyLobbyCameraPose writes back after each setup step.
        /// </summary>
        private static readonly Vector3 LobbyCameraPosition = new Vector3(2.8f, 31.5f, -18f);
        private static readonly Quaternion LobbyCameraRotation = Quaternion.Euler(15f, 0f, 0f);

        [Header("Spawn Setup")] [SerializeField]
        private Transform _modelStage;

        [SerializeField] private List<HeroController> _heroPrefabs;
        [SerializeField] private List<Transform> _heroPositions;
        [SerializeField] private List<Transform> _heroSelectPositions;

        /// <summary>
        /// Both lists gain one entry per spawned hero in the same step, so index i in one matches
        /// index i in the other.
        /// </summary>
        private readonly List<HeroController> _spawnedHeroes = new List<HeroController>();
        private readonly List<Hero> _spawnedHeroData = new List<Hero>();
        private Camera _mainCamera;
        /// <summary>
        /// A value of -1 means nothing is selected yet; SelectedHeroData then falls back to the
        /// progress record's current hero.
        /// </summary>
        private int _selectedIndex = -1;
        private bool _isSpawning;
        /// <summary>
        /// True while ProcessSelectionQueue is draining requests; Reinit also waits on this flag.
        /// </summary>
        private bool _isTransitioning;
        /// <summary>
        /// Holds only the most recent pending click, so a newer click overwrites an older one that
        /// has not started yet.
        /// </summary>
        private HeroController _queuedSelection;
        public event System.Action<Hero, HeroStatusSnapshot> SelectedHeroChanged;

        [Inject] public HeroProgress HeroProgress { get; set; }
        [Inject] public HeroStorage HeroStorage { get; set; }
        [Inject] private ItemData ItemData { get; set; }
        [Inject] private Game.Content.WorldContent Content { get; set; }
        /// <summary>
        /// Uses the spawned data only while _selectedIndex is inside the list, so after Reinit
        /// clears it the saved current hero is returned instead.
        /// </summary>
        public Hero SelectedHeroData => _selectedIndex >= 0 && _selectedIndex < _spawnedHeroData.Count
            ? _spawnedHeroData[_selectedIndex]
            : HeroProgress.GetCurrent();

        /// <summary>
        /// With no hero, id 0 is looked up, so this succeeds only if some hero really has id 0 and
        /// a status.
        /// </summary>
        public bool TryGetSelectedHeroStatus(out PlayerStatusProgress statusProgress)
        {
            var hero = SelectedHeroData;
            return TryGetHeroStatus(hero != null ? hero.id : 0, out statusProgress);
        }

        /// <summary>
        /// Linear search of HeroProgress.Heroes; returns false when no hero has the id or its
        /// status is null.
        /// </summary>
        public bool TryGetHeroStatus(int heroId, out PlayerStatusProgress statusProgress)
        {
            var hero = HeroProgress.Heroes.Find(candidate => candidate != null && candidate.id == heroId);
            statusProgress = hero != null ? hero.status : null;
            return statusProgress != null;
        }

        /// <summary>
        /// Requires a spawned model with this id, otherwise Empty is returned even when progress
        /// knows the hero. The status and equipment lookups may fail, and their null out values are
        /// passed on unchanged.
        /// </summary>
        public HeroStatusSnapshot GetHeroStatusSnapshot(int heroId)
        {
            var playerStatus = GetSpawnedHeroStatus(heroId);
            if (playerStatus == null)
            {
                return HeroStatusSnapshot.Empty;
            }

            TryGetHeroStatus(heroId, out var statusProgress);
            TryGetHeroEquipment(heroId, out var slotProgress);
            var equipmentSnapshot = CreateEquipmentSnapshot(slotProgress);
            return playerStatus.CreateLobbySnapshot(statusProgress, equipmentSnapshot);
        }

        private bool TryGetHeroEquipment(int heroId, out SlotProgress slotProgress)
        {
            var hero = HeroProgress.Heroes.Find(candidate => candidate != null && candidate.id == heroId);
            slotProgress = hero != null ? hero.equipment : null;
            return slotProgress != null;
        }

        /// <summary>
        /// Sums item bonuses over all equipment slots; for example two items with atk 5 and 3 give
        /// atk 8. Slots with no item id, or ids ItemData does not resolve, add nothing, and with no
        /// slot list or no ItemData the fresh snapshot is returned as created.
        /// </summary>
        private SumEquip CreateEquipmentSnapshot(SlotProgress slotProgress)
        {
            var snapshot = new SumEquip();
            var slotEquipment = slotProgress?.slotEquipment;
            if (slotEquipment == null || ItemData == null)
            {
                return snapshot;
            }

            for (var i = 0; i < slotEquipment.Count; i++)
            {
                var equipment = slotEquipment[i];
                if (equipment == null || equipment.item_id <= 0)
                {
                    continue;
                }

                var item = ItemData.Get_Item(equipment.item_id);
                if (item == null)
                {
                    continue;
                }

                snapshot.atk += item.atk;
                snapshot.atkSpd += item.atkSpd;
                snapshot.criticalRate += item.criPercent;
                snapshot.def += item.def;
                snapshot.evasion += item.CombatEvasionBonus;
                snapshot.hp += item.hp;
                snapshot.movespd += item.moveSpd;
                snapshot.mp += item.mp;
                snapshot.accuracy += item.CombatAccuracyBonus;
                snapshot.atkRange += item.atkRange;
            }

            return snapshot;
        }

        /// <summary>
        /// The camera pose is applied after each await, and facing after spawn and after init, so
        /// the lobby pose is what remains after those frames. Exceptions in this async void method
        /// are not observed by any caller.
        /// </summary>
        private async void Start()
        {
            await UniTask.WaitUntil(() => Camera.main != null);
            ApplyLobbyCameraPose();
            await SpawnHeroes();
            ApplyLobbyCameraPose();
            ApplyPreviewFacingCamera();
            await WaitForInit();
            ApplyLobbyCameraPose();
            ApplyPreviewFacingCamera();
        }

        /// <summary>
        /// Yields one frame, then waits for storage initialisation. The saved hero's index in
        /// _spawnedHeroData is also its index in _spawnedHeroes; if nothing was spawned, or the
        /// hero is not available, no selection is made.
        /// </summary>
        private async UniTask WaitForInit()
        {
            await UniTask.Yield();
            await UniTask.WaitUntil(() => HeroStorage.IsInit);
            
            var currentHero = HeroProgress.GetCurrent();
            var currentIndex = currentHero != null
                ? _spawnedHeroData.FindIndex(hero => hero != null && hero.id == currentHero.id)
                : -1;
            if (currentIndex >= 0 && currentIndex < _spawnedHeroes.Count)
            {
                RequestSelectHero(_spawnedHeroes[currentIndex]);
            }
        }

        private void Update()
        {
            // Only a left-click press on this frame triggers selection.
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            TrySelectHero();
        }

        private void TrySelectHero()
        {
            // Clicks are ignored before ApplyLobbyCameraPose has found a camera and while models
            // are being spawned.
            if (_mainCamera == null || _isSpawning)
            {
                return;
            }

            // A ray up to 100 units from the cursor; a hit counts for a hero when the collider is
            // on the hero's transform or any child of it.
            if (!Physics.Raycast(_mainCamera.ScreenPointToRay(Input.mousePosition), out var hit, 100f))
            {
                return;
            }

            foreach (var hero in _spawnedHeroes.Where(hero => hit.transform == hero.transform || hit.transform.IsChildOf(hero.transform)))
            {
                RequestSelectHero(hero);
                return;
            }
        }

        /// <summary>
        /// The marker switches at once, before any movement, so the click shows immediate feedback.
        /// A drain is started only when none is running; a running one picks up the new request in
        /// its loop.
        /// </summary>
        private void RequestSelectHero(HeroController hero)
        {
            if (hero == null)
            {
                return;
            }

            SetOnlySelectionMarkerActive(hero);
            _queuedSelection = hero;

            if (!_isTransitioning)
            {
                ProcessSelectionQueue().Forget();
            }
        }

        /// <summary>
        /// Takes and clears the pending request before each SelectHero, so clicks made during a
        /// walk are handled after it finishes, with only the last one kept.
        /// </summary>
        private async UniTaskVoid ProcessSelectionQueue()
        {
            if (_isTransitioning)
            {
                return;
            }

            _isTransitioning = true;

            try
            {
                while (_queuedSelection != null)
                {
                    var next = _queuedSelection;
                    _queuedSelection = null;
                    await SelectHero(next);
                }
            }
            finally
            {
                // If SelectHero throws, the loop stops with a request possibly still queued; the
                // drain is restarted for it only after the flag is cleared, since the new call
                // would otherwise return at the guard.
                _isTransitioning = false;

                if (_queuedSelection != null)
                {
                    ProcessSelectionQueue().Forget();
                }
            }
        }

        /// <summary>
        /// Marks spawning for the whole load so clicks and SelectHero do nothing meanwhile; if
        /// storage is not initialised after Load, nothing is spawned.
        /// </summary>
        private async UniTask SpawnHeroes()
        {
            _isSpawning = true;

            await HeroStorage.Load();
            if (!HeroStorage.IsInit)
            {
                _isSpawning = false;
                return;
            }

            var heroes = HeroProgress.Heroes.Where(HeroProgress.IsAvailable).ToList();

            _spawnedHeroes.Clear();
            _spawnedHeroData.Clear();

            for (var i = 0; i < heroes.Count; i++)
            {
                var hero = heroes[i];

                // Heroes beyond the number of rest positions are not spawned at all.
                if (i >= _heroPositions.Count)
                {
                    Debug.LogWarning($"Not enough positions for hero {hero.id}");
                    break;
                }

                // The hero's classType is used as an index into _heroPrefabs, and Content may
                // replace that prefab; the original is kept when it returns null.
                var prefab = _heroPrefabs[(int)hero.classType];
                var resolvedPrefab = Content?.ResolveHero(prefab) ?? prefab;
                if (resolvedPrefab == null)
                {
                    Debug.LogError($"No prefab found for hero {hero.id}");
                    continue;
                }

                var spawnPosition = _heroPositions[i].position;
                var instance =
                    UnityProxy.InstantiateDirectly(resolvedPrefab, spawnPosition,
                        _heroPositions[i].rotation, _modelStage);

                // Disabling the controller component stops its per-frame Unity callbacks for the
                // preview model.
                instance.enabled = false;

                instance.Id = hero.id;
                instance.Name = hero.name;
                instance.HeroIdentity?.ApplyLobbyPvpStatus(hero.status);
                instance.SetSelectionMarkerActive(false);

                _spawnedHeroes.Add(instance);
                _spawnedHeroData.Add(hero);
            }

            // Waits one frame, cancelled if this object is destroyed, then resets every model to
            // its rest pose facing the camera before clicks are accepted again.
            await UniTask.Yield(this.GetCancellationTokenOnDestroy());
            ApplyLobbyCameraPose();
            ApplyPreviewSpawnTransforms();
            _isSpawning = false;
        }

        /// <summary>
        /// Runs one selection: saves the hero as current when it differs, raises
        /// SelectedHeroChanged, then walks both heroes at the same time and finally turns them to
        /// the camera. For example, with hero 0 selected and hero 2 clicked, hero 0 walks to
        /// _heroPositions[0] and hero 2 walks to _heroSelectPositions[2].
        /// </summary>
        private async UniTask SelectHero(HeroController selected)
        {
            if (_isSpawning || selected == null)
            {
                return;
            }

            var selectedSpawnIndex = _spawnedHeroes.IndexOf(selected);
            if (selectedSpawnIndex < 0)
            {
                return;
            }

            if (selectedSpawnIndex >= _heroSelectPositions.Count)
            {
                Debug.LogWarning($"Not enough selected positions for hero index {selectedSpawnIndex}");
                return;
            }

            var currentProgress = HeroProgress.GetCurrent();
            var isSameProgressHero = currentProgress != null && currentProgress.id == selected.Id;
            // Same model and already the saved hero: only the marker is refreshed. If the index
            // matches but the saved hero differs, the code goes on and saves it again.
            if (_selectedIndex == selectedSpawnIndex && isSameProgressHero)
            {
                SetOnlySelectionMarkerActive(selected);
                return;
            }

            var previousSelectedIndex = _selectedIndex;
            if (!isSameProgressHero)
            {
                HeroProgress.SetCurrent(selected.Id);
                E.OnChangeHeroes(); 
            }
            Debug.Log($"Hero {selected.Id} selected for this session.");

            _selectedIndex = selectedSpawnIndex;
            SetOnlySelectionMarkerActive(selected);
            // Listeners are notified before any movement starts, so they see the new hero while
            // the models are still walking.
            NotifySelectedHeroChanged();

            var moveTasks = new List<UniTask>(2);
            // The previous hero walks back only when its index is valid for both lists and it
            // actually sits away from its rest spot.
            if (previousSelectedIndex >= 0 && previousSelectedIndex < _spawnedHeroes.Count &&
                previousSelectedIndex < _heroPositions.Count && previousSelectedIndex != _selectedIndex)
            {
                var previousHero = _spawnedHeroes[previousSelectedIndex];
                var previousTargetPosition = _heroPositions[previousSelectedIndex].position;
                if (previousHero != null && HasHorizontalOffset(previousHero.transform.position, previousTargetPosition))
                {
                    moveTasks.Add(MovePreviewTo(previousHero.transform, previousTargetPosition));
                }
            }

            var selectedTargetPosition = _heroSelectPositions[_selectedIndex].position;
            if (HasHorizontalOffset(selected.transform.position, selectedTargetPosition))
            {
                // The marker is set again when the walker is close to its spot, since a newer
                // request may have moved it meanwhile.
                moveTasks.Add(MovePreviewTo(selected.transform, selectedTargetPosition, () =>
                {
                    SetOnlySelectionMarkerActive(selected);
                }));
            }
            else
            {
                SetOnlySelectionMarkerActive(selected);
            }

            if (moveTasks.Count > 0)
            {
                await UniTask.WhenAll(moveTasks);
            }

            // Both heroes then turn smoothly to the camera; MovePreviewTo has already done this
            // for any hero that walked.
            var rotateTasks = new List<UniTask>(2);
            if (previousSelectedIndex >= 0 && previousSelectedIndex < _spawnedHeroes.Count
                                           && previousSelectedIndex != _selectedIndex)
            {
                var previousHero = _spawnedHeroes[previousSelectedIndex];
                if (previousHero != null)
                {
                    rotateTasks.Add(RotateTowardsCameraSmooth(previousHero.transform));
                }
            }

            rotateTasks.Add(RotateTowardsCameraSmooth(selected.transform));
            await UniTask.WhenAll(rotateTasks);

            // If a different hero was queued during the walk, its marker, set by
            // RequestSelectHero, is left as it is.
            if (_queuedSelection == null || _queuedSelection == selected)
            {
                SetOnlySelectionMarkerActive(selected);
            }
        }

        private void NotifySelectedHeroChanged()
        {
            var hero = SelectedHeroData;
            if (hero == null)
            {
                return;
            }

            SelectedHeroChanged?.Invoke(hero, GetHeroStatusSnapshot(hero.id));
        }

        /// <summary>
        /// Returns the PlayerStatus of the first spawned model with the id, or null when there is
        /// none.
        /// </summary>
        private PlayerStatus GetSpawnedHeroStatus(int heroId)
        {
            foreach (var hero in _spawnedHeroes)
            {
                if (hero != null && hero.Id == heroId)
                {
                    return hero.PlayerStatus;
                }
            }

            return null;
        }

        private void SetOnlySelectionMarkerActive(HeroController selected)
        {
            foreach (var hero in _spawnedHeroes)
            {
                if (hero != null)
                {
                    hero.SetSelectionMarkerActive(hero == selected);
                }
            }
        }

        /// <summary>
        /// Height is ignored: (0,5,0) against (0.05,0,0) gives 0.05, which is not above 0.1, so
        /// there is no offset.
        /// </summary>
        private static bool HasHorizontalOffset(Vector3 currentPosition, Vector3 targetPosition)
        {
            currentPosition.y = 0f;
            targetPosition.y = 0f;
            return Vector3.Distance(currentPosition, targetPosition) > PreviewSelectionMarkerDistance;
        }

        /// <summary>
        /// Turns in place until facing the target within 2 degrees, then plays the move animation
        /// and steps toward a target kept at the hero's own height. The callback fires once, on the
        /// step that brings the hero within 0.1 units, or after the loop when the hero started that
        /// close. Cancellation on destroy is swallowed and other errors are rethrown with their
        /// original stack trace. Every exit plays Idle and turns the hero back to the camera.
        /// </summary>
        private async UniTask MovePreviewTo(Transform heroTransform, Vector3 targetPosition, Action onAlmostArrived = null)
        {
            var token = this.GetCancellationTokenOnDestroy();
            var flatTarget = new Vector3(targetPosition.x, heroTransform.position.y, targetPosition.z);
            var animationManager = heroTransform.GetComponent<AnimationManager>();
            var didAlmostArrive = false;
            try
            {
                await RotateTowardsMovementBeforeMove(heroTransform, flatTarget, token);
                animationManager?.Move();
                
                // A destroyed transform compares equal to null, which ends the loop.
                while (heroTransform != null && HasHorizontalOffset(heroTransform.position, flatTarget))
                {
                    RotateTowardsMovement(heroTransform, flatTarget);
                    heroTransform.position =
                        Vector3.MoveTowards(heroTransform.position, flatTarget, PreviewMoveSpeed * Time.deltaTime);
                    InvokeAlmostArrivedIfNeeded(heroTransform, flatTarget, onAlmostArrived, ref didAlmostArrive);
                    await UniTask.Yield(token);
                }

                if (!didAlmostArrive)
                {
                    onAlmostArrived?.Invoke();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            finally
            {
                animationManager?.Idle();
                if (heroTransform != null)
                {
                    await RotateTowardsCameraSmooth(heroTransform);
                }
            }
        }

        /// <summary>
        /// The ref flag makes the callback run at most once per walk, however many frames stay
        /// within range.
        /// </summary>
        private static void InvokeAlmostArrivedIfNeeded(Transform heroTransform, Vector3 targetPosition, Action onAlmostArrived, ref bool didAlmostArrive)
        {
            if (didAlmostArrive || onAlmostArrived == null)
            {
                return;
            }

            var currentPosition = heroTransform.position;
            currentPosition.y = 0f;
            targetPosition.y = 0f;
            if (Vector3.Distance(currentPosition, targetPosition) > PreviewSelectionMarkerDistance)
            {
                return;
            }

            didAlmostArrive = true;
            onAlmostArrived();
        }

        /// <summary>
        /// Returns at once when already facing or when the transform is destroyed; each frame
        /// applies one Slerp step.
        /// </summary>
        private async UniTask RotateTowardsMovementBeforeMove(Transform heroTransform, Vector3 targetPosition, System.Threading.CancellationToken token)
        {
            while (heroTransform != null && !IsFacingMovement(heroTransform, targetPosition))
            {
                RotateTowardsMovement(heroTransform, targetPosition);
                await UniTask.Yield(token);
            }
        }

        /// <summary>
        /// Instant turn that ignores height; a squared length at or below 0.001 is skipped, since
        /// LookRotation needs a direction that is not zero.
        /// </summary>
        private void RotateTowardsCamera(HeroController hero)
        {
            if (_mainCamera == null)
            {
                return;
            }

            var direction = _mainCamera.transform.position - hero.transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.001f)
            {
                hero.transform.rotation = Quaternion.LookRotation(direction);
            }
        }

        /// <summary>
        /// Restores each model's rest position and rotation, then overrides the rotation to face
        /// the camera.
        /// </summary>
        private void ApplyPreviewSpawnTransforms()
        {
            for (var i = 0; i < _spawnedHeroes.Count && i < _heroPositions.Count; i++)
            {
                var hero = _spawnedHeroes[i];
                var spawn = _heroPositions[i];
                if (hero == null || spawn == null)
                {
                    continue;
                }

                hero.transform.SetPositionAndRotation(spawn.position, spawn.rotation);
                RotateTowardsCamera(hero);
            }
        }

        private static void RotateTowardsMovement(Transform heroTransform, Vector3 targetPosition)
        {
            var direction = targetPosition - heroTransform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude <= 0.001f)
            {
                return;
            }

            var targetRotation = Quaternion.LookRotation(direction);
            // Unity's Slerp clamps its factor, so at very low frame rates the turn completes in
            // one step.
            heroTransform.rotation = Quaternion.Slerp(heroTransform.rotation, targetRotation,
                PreviewTurnSpeed * Time.deltaTime);
        }

        private static bool IsFacingMovement(Transform heroTransform, Vector3 targetPosition)
        {
            var direction = targetPosition - heroTransform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude <= 0.001f)
            {
                // A hero already at its target counts as facing it, so the turn-before-walk loop
                // does not wait for ever.
                return true;
            }

            return Vector3.Angle(heroTransform.forward, direction) <= PreviewTurnAngleThreshold;
        }

        /// <summary>
        /// Time-based turn over 0.2 seconds from a start rotation captured once, about 12 frames at
        /// 60 fps. It snaps to the exact target at the end, and stops if the transform is destroyed
        /// mid-turn.
        /// </summary>
        private async UniTask RotateTowardsCameraSmooth(Transform heroTransform, float duration = 0.2f)
        {
            if (_mainCamera == null || heroTransform == null)
            {
                return;
            }

            var direction = _mainCamera.transform.position - heroTransform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude <= 0.001f)
            {
                return;
            }

            var startRotation = heroTransform.rotation;
            var targetRotation = Quaternion.LookRotation(direction);

            var elapsed = 0f;
            while (elapsed < duration)
            {
                if (heroTransform == null)
                {
                    break;
                }

                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);

                heroTransform.rotation = Quaternion.Slerp(startRotation, targetRotation, t);

                await UniTask.Yield();
            }

            if (heroTransform != null)
            {
                heroTransform.rotation = targetRotation;
            }
        }

        /// <summary>
        /// Waits for any spawn or walk to finish, then destroys all models and resets the selection
        /// and queue. WaitForInit is not run again, so no hero is auto-selected and
        /// SelectedHeroData falls back to the saved current hero.
        /// </summary>
        public async UniTask Reinit()
        {
            if (_isSpawning || _isTransitioning)
            {
                Debug.LogWarning("Reinit called during hero setup, waiting...");
                await UniTask.WaitUntil(() => !_isSpawning && !_isTransitioning);
            }

            Debug.Log("Reinitializing heroes...");

            foreach (var hero in _spawnedHeroes.Where(hero => hero != null))
            {
                UnityProxy.DestroyDirectly(hero.gameObject);
            }

            _spawnedHeroes.Clear();
            _spawnedHeroData.Clear();
            _selectedIndex = -1;
            _queuedSelection = null;

            await SpawnHeroes();
            ApplyLobbyCameraPose();
            ApplyPreviewFacingCamera();
        }

        /// <summary>
        /// Refreshes the cached camera that clicks and rotations use; with no main camera the cache
        /// becomes null and those paths do nothing.
        /// </summary>
        private void ApplyLobbyCameraPose()
        {
            _mainCamera = Camera.main;
            if (_mainCamera == null)
            {
                return;
            }

            _mainCamera.transform.SetPositionAndRotation(LobbyCameraPosition, LobbyCameraRotation);
            _mainCamera.fieldOfView = LobbyCameraFieldOfView;
        }

        /// <summary>
        /// Turns every spawned model to face the camera instantly, without moving any of them.
        /// </summary>
        private void ApplyPreviewFacingCamera()
        {
            for (var i = 0; i < _spawnedHeroes.Count; i++)
            {
                var hero = _spawnedHeroes[i];
                if (hero != null)
                {
                    RotateTowardsCamera(hero);
                }
            }
        }
    }
}
