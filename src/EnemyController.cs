/*
 * Runs one enemy's behaviour. Each Update on the server, or on any instance not spawned on the
 * network, drives a state machine held in ctrlAnimState: it either patrols around spawnPoint or
 * chases, attacks and walks back home. Spawned client replicas only ease the networked pose in
 * LateUpdate and play the death fade. Movement asks ResolveServerMovementDirection for a flat
 * direction, which comes from NavMesh routes built under a static per-frame and per-second budget
 * shared by all enemies, and then moves through the CharacterController with gravity. Hits arrive
 * through GetDamage and ApplyPeriodicDamage, which record damage per attacker, re-arm the chase
 * and, at zero HP, run HandleDeath once to drop loot, grant rewards and quest kills and schedule
 * despawn, while HP and MP regen run as cancellable UniTask loops.
 */
using System;
using System.Collections.Generic;
using NorroVel.Localizations;
using Game.Controller;
using Game.Combat;
using Game.Skill;
using Game.StatusEffects;
using Sound;
using Server.Party;
using Cysharp.Threading.Tasks;
using PurrNet;
using Server;
using UI.Message;
using UnityEngine;
using UnityEngine.AI;
using VContainer;
using System.Threading;
using Assets.Script.Enemy;
using Menu;
using Enemy;
using Enemy.EnemyHelper;
using EnemyHelper = Enemy.EnemyHelper;


/// <summary>
/// Start and the tick code read AnimationManagerEnemy, EnemyStatus and CharacterController without
/// null checks in several places, so these attributes are what keep a prefab from lacking them.
/// </summary>
[RequireComponent(typeof(AnimationManagerEnemy))]
[RequireComponent(typeof(EnemyStatus))]
[RequireComponent(typeof(EnemySupportSkillCaster))]
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(Assets.Script.Enemy.DropItem))]
public class EnemyController : AController
{
    /// <summary>
    /// Raised at most once, from NotifyDeathPresentation, which is guarded by
    /// _deathPresentationNotified.
    /// </summary>
    public event Action<EnemyController> OnDeath;
    private const string CombatDamageTraceEnvironmentVariable = "WOH_COMBAT_DAMAGE_TRACE";
    private const string CombatLogKey = "[CombatDamageTrace]";
    private const string IS_RUNNING_PARAM = "IsRunning";
    /// <summary>
    /// HandleHit multiplies the formula's raw damage by a uniform value in this range, so a raw 100
    /// lands between 90 and 110 before flooring.
    /// </summary>
    private const float PlayerDamageRandomMin = 0.9f;
    private const float PlayerDamageRandomMax = 1.1f;

    /// <summary>
    /// Used by CalculateEnemyDebuffLandModifier: each level the enemy is above the player adds 0.12
    /// to the landing factor, each resistance point takes away 1.2%, and the result is clamped to
    /// 0.15..2.
    /// </summary>
    private const float DebuffLevelChancePerLevel = 0.12f;
    private const float DebuffStatResistancePerPoint = 0.012f;
    private const float MinDebuffLandModifier = 0.15f;
    private const float MaxDebuffLandModifier = 2f;
    /// <summary>
    /// Intervals returned by ResolveDedicatedTickInterval for the idle, combat, movement and patrol
    /// states.
    /// </summary>
    private const float DedicatedIdleTickInterval = 0.25f;
    private const float DedicatedCombatTickInterval = 0.1f;
    private const float DedicatedMovementTickInterval = 0.2f;
    private const float DedicatedPatrolTickInterval = 0.2f;
    private const float DedicatedMaxSimulationDeltaTime = 0.5f;
    /// <summary>
    /// GetNextPatrolWaitDelay multiplies the random wait by this, so a configured range of 1..2
    /// gives waits of 4..8 seconds.
    /// </summary>
    private const float PatrolWaitDelayMultiplier = 4f;
    private const float PatrolNearbyPlayerRefreshInterval = 0.5f;
    /// <summary>
    /// Used by ApplyReplicaNetworkSmoothing: SmoothDamp time for position, exponential sharpness
    /// for rotation, and a gap of 5 units or more snaps the replica instead of easing it.
    /// </summary>
    private const float ReplicaPositionSmoothTime = 0.1f;
    private const float ReplicaRotationSharpness = 15f;
    private const float ReplicaTeleportDistance = 5f;
    private static readonly bool CombatDamageTraceEnabled = true;
    /// <summary>
    /// Filled by VContainer property injection. TryGetSupportSkill returns false while it is null,
    /// so without injection no support skill can resolve, be normalized or be cast.
    /// </summary>
    [VContainer.Inject]
    public EnemySupportSkillDatabase InjectedSupportSkillDatabase { get; set; }

    /// <summary>
    /// CanRegenerate refuses regen for this many seconds after RegisterCombatResourceUse, which
    /// runs on damage taken and MP spent.
    /// </summary>
    private static double CombatRegenLockDurationSeconds => 10d;

    [Header("Поведение врага (Standing, MoveAround)")]
    public Enemy.EnemyHelper.EnemyBehavior behavior;

    [Header("Агрессивность врага (Natural, Wild)")]
    public Enemy.EnemyHelper.EnemyNature nature;

    [Header("Стиль движения врага (MoveToNext, Waiting)")]
    public Enemy.EnemyHelper.MoveAroundBehavior moveBehavior;

    [Header("Задержка агро после спавна")]
    [Tooltip("В течение этого времени моб не агрится первым. Атака игрока мгновенно снимает задержку.")]
    [Min(0f)]
    [SerializeField] private float spawnAggroDelay = 10f;

    /// <summary>
    /// While true, EnemyMovementBattle moves toward target.TargetPosition; while false it moves
    /// toward spawnPoint.
    /// </summary>
    [Header("Преследовать цель")]
    public bool chaseTarget;

    [Header("Задержка перед уничтожением объекта после смерти")]
    public float deadTimer;

    [Header("Включить плавную прозрачность при сметри врага")]
    public bool deadTransperent;

    [Header("Скорость изменения прозрачности")]
    public float speedFade;

    [Header("Обычный материал")]
    public Material deadMaterialNormal;

    [Header("Прозрачный материал для смерти")]
    public Material deadMaterialTransparent;

    /// <summary>
    /// Read by Start to decide which regen loops to start, checked again on each loop tick, and
    /// used to set enableRegen when the enemy heads home.
    /// </summary>
    public bool regenHP;
    public bool regenMP;
    /// <summary>
    /// Main state of the machine. EnemyAnimationState maps it to an animation each tick, and the
    /// patrol, combat and damage code move it between Idle, Move, WaitAttack, Attack, TakeAtk and
    /// Death.
    /// </summary>
    public ControlAnimationState ctrlAnimState = ControlAnimationState.Idle;
    /// <summary>
    /// Patrol radius around spawnPoint used by TrySetRandomPosition. At or below ArriveThreshold no
    /// patrol point is ever picked.
    /// </summary>
    public float movePhase;
    /// <summary>
    /// Current soft leash radius. ResumeChaseAfterCombatContact widens it when the enemy is hit
    /// outside it, and every return home restores defaultReturnPhase.
    /// </summary>
    public float returnPhase;
    [Tooltip("Maximum distance from spawn. Zero uses returnPhase x2, or x1 for RaidBoss; exceeding it clears the target and forces a return home.")]
    [Min(0f)]
    [SerializeField] private float hardLeashDistance;
    [Min(0.01f)]
    public float hpRegenTime = 2f;
    [Min(0.01f)]
    public float mpRegenTime = 2f;
    /// <summary>
    /// Range in seconds for the random patrol wait before PatrolWaitDelayMultiplier is applied.
    /// </summary>
    public float delayNextTargetMin;
    public float delayNextTargetMax;

    [Header("Patrol movement filtering")]
    [Tooltip("Minimum time the enemy should actually move toward a patrol point. Prevents very short animation bursts.")]
    [Min(0f)]
    [SerializeField] private float minimumPatrolMoveDuration = 0.5f;

    [Tooltip("Patrol remains active only while a living player is nearby. Set <= 0 to auto-resolve from patrol radius.")]
    [SerializeField] private float patrolPlayerActivationRadius;

    /// <summary>
    /// Countdown in seconds for UpdateWaitingForNextMove; once it drops below zero a new patrol
    /// point is picked.
    /// </summary>
    private float timeToWaitBeforeNextMove;
    private AnimationManagerEnemy animationManager;
    public EnemyStatus enemyStatus;
    private EnemyIdentity _enemyIdentity;
    private EnemySupportSkillCaster _enemySupportSkillCaster;
    private NetworkTransform _networkTransform;
    /// <summary>
    /// Captured in Awake, inactive children included, so that DisableCollidersForDeath can switch
    /// every one of them off.
    /// </summary>
    private Collider[] _colliders;
    private CharacterController controller;
    [SerializeField] private Terrain patrolTerrain;
    /// <summary>
    /// Replica smoothing state kept between LateUpdate calls. _replicaSmoothingInitialized is
    /// cleared on every authoritative frame, so the next replica frame starts from the current
    /// transform instead of an old pose.
    /// </summary>
    private Vector3 _replicaSmoothedPosition;
    private Vector3 _replicaPositionVelocity;
    private Quaternion _replicaSmoothedRotation;
    private bool _replicaSmoothingInitialized;
    /// <summary>
    /// Scales regen speed: with hpRegenTime 2 the HP loop adds 0.25 / 2 = 0.125 points per second.
    /// </summary>
    private const float EnemyRegenSpeedMultiplier = 0.25f;
    /// <summary>
    /// Time.time of the latest RegisterAttacker call. Negative infinity makes every recent-window
    /// check fail.
    /// </summary>
    private float _lastAttackerTime = float.NegativeInfinity;
    /// <summary>
    /// Damage per attacking player, read for shared kill rewards. Entries idle for more than 30
    /// seconds of unscaled time are pruned or restarted.
    /// </summary>
    private readonly Dictionary<PlayerID, MobDamageContribution> _damageContributionByAttacker =
        new Dictionary<PlayerID, MobDamageContribution>();
    /// <summary>
    /// Reused list of keys to remove, because the dictionary cannot be modified while it is being
    /// enumerated.
    /// </summary>
    private readonly List<PlayerID> _expiredDamageContributorBuffer = new List<PlayerID>();

    [Header("Support Skills")]
    [SerializeField] private List<EnemySupportSkillEntry> _supportSkills = new List<EnemySupportSkillEntry>();

    public IReadOnlyList<EnemySupportSkillEntry> SupportSkills => _supportSkills;

    public EnemySupportSkillDatabase SupportSkillDatabase => InjectedSupportSkillDatabase;

    /// <summary>
    /// False both for a null list and for an empty one, so both support-skill paths in WaitAttack
    /// skip straight to the basic attack.
    /// </summary>
    public bool HasSupportSkills => _supportSkills != null && _supportSkills.Count > 0;

    public EnemySupportSkillCaster SupportSkillCaster => _enemySupportSkillCaster;

    /// <summary>
    /// Fetched lazily so callers that reach it before Start still get the component.
    /// </summary>
    public EnemyIdentity EnemyIdentity
    {
        get
        {
            if (_enemyIdentity == null)
                _enemyIdentity = GetComponent<EnemyIdentity>();

            return _enemyIdentity;
        }
    }

    public bool IsHardLeashReturning => _hardLeashReturning;

    /// <summary>
    /// Inspector returnPhase captured in Start; every leash reset restores returnPhase to it, and
    /// ResolveHardLeashDistance builds on it.
    /// </summary>
    private float defaultReturnPhase;
    /// <summary>
    /// Position at Start. Patrol points, both leash distances and the return-home goal are all
    /// measured from here.
    /// </summary>
    private Vector3 spawnPoint;
    /// <summary>
    /// Current patrol goal. CommitPatrolDestination sets it from randomMoveVector, and arrival is
    /// checked against it in flat distance.
    /// </summary>
    private Vector3 destinationPosition;
    private float destinationDistance;
    /// <summary>
    /// Velocity in units per second. x and z come from the route direction times moveSpeed, y
    /// collects gravity, and the whole vector is scaled by the tick delta before
    /// CharacterController.Move.
    /// </summary>
    private Vector3 movedir;
    private float moveSpeed;
    private Vector3 ctargetPos;
    private Vector3 targetPos;
    private Quaternion targetRotation;
    /// <summary>
    /// Result of the critical roll in WaitAttack; EnemyAnimationState plays CriticalAttack instead
    /// of Attack while it is set.
    /// </summary>
    private bool checkCritical;
    /// <summary>
    /// Makes sure UseDropItem runs at most once for this enemy.
    /// </summary>
    private bool _dropProcessed;
    private DropItem _dropItem;
    /// <summary>
    /// Last player who hit this enemy, set only on the server or offline. It is the preferred drop
    /// owner and the fallback reward and quest recipient.
    /// </summary>
    private PlayerStatus _lastAttacker;
    private HeroIdentity _lastAttackerIdentity;
    private bool _serverSimulationActive = true;
    /// <summary>
    /// Time.timeAsDouble of the last hit or miss taken. For 5 seconds after it the soft leash does
    /// not fire.
    /// </summary>
    private double _lastCombatContactAt = double.NegativeInfinity;
    /// <summary>
    /// Unscaled time before which PruneExpiredDamageContributions does nothing.
    /// </summary>
    private float _nextDamageContributionPruneAt;
    private Vector3 randomMoveVector;
    private float randomAngle;
    private Shader alphaShader;
    /// <summary>
    /// Set on returns home when some regen is allowed. When the enemy arrives back within attack
    /// range of spawn with this set, it parks there and drops its target; the regen loops
    /// themselves do not read it.
    /// </summary>
    private bool enableRegen;
    /// <summary>
    /// One token source per regen loop. Null means that loop is not running, which StartRegen
    /// relies on so it never starts a second one.
    /// </summary>
    private CancellationTokenSource _hpRegenCts;
    private CancellationTokenSource _mpRegenCts;
    private double _lastHpRegenTime;
    private double _lastMpRegenTime;
    private float _hpRegenAccumulator;
    private float _mpRegenAccumulator;
    /// <summary>
    /// Time on PlayerStatus.TimeProvider of the latest damage taken or MP spent; CanRegenerate
    /// measures the 10-second lock from it.
    /// </summary>
    private double _lastCombatResourceUseTime;
    private GameObject detectArea;
    public Texture2D EnemyImage;
    private float fadeValue;

    /// <summary>
    /// MaxHp and MaxMp as read in Start.
    /// </summary>
    [HideInInspector] public float defaultHp;
    [HideInInspector] public float defaultMp;
    /// <summary>
    /// Random index into animationManager.takeAttack, picked on each GetDamage call that gets past
    /// the early checks.
    /// </summary>
    [HideInInspector] public int typeTakeAttack;
    /// <summary>
    /// Set by DeadTransparentSetup. While it is set and the enemy is dead, the fade moves forward
    /// every tick on both authority and replicas.
    /// </summary>
    [HideInInspector] public bool startFade;
    /// <summary>
    /// One-shot guards: each makes its method safe to call from several paths, so despawn
    /// scheduling, fade scheduling, death notification, death handling and spawn release each
    /// happen only once.
    /// </summary>
    private bool _destroyScheduled;
    private bool _deathFadePresentationScheduled;
    private bool _deathPresentationNotified;
    private bool _deathHandled;
    private bool _spawnOwnerNotified;
    private bool _hasNearbyPlayerForPatrol = true;
    /// <summary>
    /// Called once with this controller by NotifySpawnOwnerReleased, from HandleDeath or OnDestroy,
    /// whichever comes first.
    /// </summary>
    private Action<EnemyController> _spawnReleaseCallback;
    private bool _isInitialized;
    private float _serverTickAccumulator;
    /// <summary>
    /// Delta for the current tick, set by ShouldRunSimulationTick. SimulationDeltaTime falls back
    /// to Time.deltaTime while it is zero or less.
    /// </summary>
    private float _simulationDeltaTime;
    /// <summary>
    /// Time.timeAsDouble from which CanAcquireAggro turns true. Any hit or miss sets it to the
    /// current time.
    /// </summary>
    private double _aggroAllowedAt;
    private float _nextPatrolNearbyPlayerCheckAt;
    /// <summary>
    /// Set for any walk home and cleared once the enemy is back within attack range of spawn or a
    /// new chase starts.
    /// </summary>
    private bool _returningToSpawn;
    /// <summary>
    /// Marks the forced return after passing the hard leash. While set, GetDamage,
    /// ApplyPeriodicDamage and AcquireAggroTarget all refuse, until EnemyMovementBattle sees the
    /// enemy back within attack range of spawn.
    /// </summary>
    private bool _hardLeashReturning;
    /// <summary>
    /// NavMesh route state. Corners are written into a fixed buffer, _navMeshCornerIndex is the
    /// next corner to walk to, and _navMeshRouteDestination is the goal the route was built for,
    /// compared against later goals to spot movement.
    /// </summary>
    private NavMeshPath _navMeshPath;
    private Vector3[] _navMeshCorners;
    private int _navMeshCornerCount;
    private int _navMeshCornerIndex;
    private bool _hasNavMeshRoute;
    private bool _hasNavMeshRouteDestination;
    /// <summary>
    /// Becomes true the first time the enemy's own position samples onto a NavMesh. Until then,
    /// failed samples report Unavailable and wait 5 seconds before trying again.
    /// </summary>
    private bool _navMeshContextConfirmed;
    /// <summary>
    /// True while walking straight off a ledge toward a lower target instead of following corners.
    /// </summary>
    private bool _isUsingDirectDrop;
    private Vector3 _navMeshRouteDestination;
    private double _nextNavMeshRepathAt;
    private double _nextNavMeshAvailabilityCheckAt;
    /// <summary>
    /// Fixed per-instance offset added to every repath delay, so enemies spawned together do not
    /// all rebuild routes on the same tick.
    /// </summary>
    private float _navMeshRepathJitter;
    /// <summary>
    /// Stuck detection for patrol: the timer counts up to a 2-second check, and _lastProgressPos is
    /// the position at the previous check.
    /// </summary>
    private float _stuckTimer;
    private Vector3 _lastProgressPos;
    /// <summary>
    /// Status of the last rebuild. ResolveServerMovementDirection falls back to it when no corner
    /// is available.
    /// </summary>
    private NavMeshRouteStatus _lastNavMeshRouteStatus = NavMeshRouteStatus.Pending;
    /// <summary>
    /// A path that fills all 64 slots is treated as unreachable, since GetCornersNonAlloc may have
    /// cut it short.
    /// </summary>
    private const int NAV_MESH_CORNER_BUFFER_SIZE = 64;
    /// <summary>
    /// Limits shared by every EnemyController: at most 8 path builds per frame and 128 per
    /// one-second window of real time.
    /// </summary>
    private const int NAV_MESH_MAX_PATH_BUILDS_PER_FRAME = 8;
    private const int NAV_MESH_MAX_PATH_BUILDS_PER_SECOND = 128;
    private const float NAV_MESH_REPATH_INTERVAL = 0.75f;
    private const float NAV_MESH_UNREACHABLE_RETRY_INTERVAL = 2f;
    private const float NAV_MESH_REPATH_JITTER_MAX = 0.25f;
    /// <summary>
    /// The goal has to move at least 1.5 flat units before an existing route counts as stale.
    /// </summary>
    private const float NAV_MESH_DESTINATION_MOVE_THRESHOLD = 1.5f;
    /// <summary>
    /// Largest distance SamplePosition may search to snap the enemy or its goal onto the NavMesh.
    /// </summary>
    private const float NAV_MESH_SAMPLE_DISTANCE = 2.5f;
    private const float NAV_MESH_AVAILABILITY_RETRY_INTERVAL = 5f;
    /// <summary>
    /// Direct drops need 1.5 to 12 units of height difference and at most 10 flat units of
    /// distance.
    /// </summary>
    private const float NAV_MESH_DIRECT_DROP_MIN_HEIGHT = 1.5f;
    private const float NAV_MESH_DIRECT_DROP_MAX_HEIGHT = 12f;
    private const float NAV_MESH_DIRECT_DROP_MAX_HORIZONTAL_DISTANCE = 10f;
    /// <summary>
    /// ResolveHardLeashDistance multiplies defaultReturnPhase by 2, or by 1 for a RaidBoss, and
    /// uses 10 when defaultReturnPhase is zero.
    /// </summary>
    private const float DEFAULT_HARD_LEASH_MULTIPLIER = 2f;
    private const float RAID_BOSS_HARD_LEASH_MULTIPLIER = 1f;
    private const float MIN_HARD_LEASH_DISTANCE = 10f;
    /// <summary>
    /// Seconds after the last hit or miss during which the soft leash is held off.
    /// </summary>
    private const double RECENT_COMBAT_CONTACT_LEASH_GRACE_SECONDS = 5d;
    /// <summary>
    /// Static budget counters behind TryConsumeNavMeshPathBudget; a frame value of -1 forces a
    /// reset on the first call.
    /// </summary>
    private static int _navMeshPathBuildsThisFrame;
    private static int _navMeshPathBuildsThisSecond;
    private static int _navMeshPathBudgetFrame = -1;
    private static double _navMeshPathBudgetWindowStartedAt;
    /// <summary>
    /// Every movement, timer and fade step reads this instead of Time.deltaTime, so all of them
    /// advance by the same per-tick delta.
    /// </summary>
    private float SimulationDeltaTime => _simulationDeltaTime > 0f ? _simulationDeltaTime : Time.deltaTime;

    /// <summary>
    /// The spawner registers here to learn when this enemy dies or is destroyed. The callback is
    /// dropped after its single call.
    /// </summary>
    public void SetSpawnReleaseCallback(Action<EnemyController> callback)
    {
        _spawnReleaseCallback = callback;
    }

    public void SetPatrolTerrain(Terrain terrain)
    {
        patrolTerrain = terrain;
    }

    public DropItem DropItem => _dropItem;

    /// <summary>
    /// Caches child colliders before any death can happen, inactive ones included, so death can
    /// turn them all off.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _colliders = GetComponentsInChildren<Collider>(true);
    }

    /// <summary>
    /// Null entries are skipped, which covers colliders destroyed after Awake cached them.
    /// </summary>
    public void DisableCollidersForDeath()
    {
        if (_colliders == null)
            return;

        for (int i = 0; i < _colliders.Length; i++)
        {
            Collider collider = _colliders[i];
            if (collider != null)
                collider.enabled = false;
        }
    }

    /// <summary>
    /// Aggro from outside. During a hard-leash return any new target is rejected. A null target
    /// only ends the chase. A real target cancels regen parking and the walk home and moves Idle or
    /// Move into WaitAttack, so the next tick starts counting down the attack.
    /// </summary>
    public void AcquireAggroTarget(GameObject targetObject)
    {
        if (_hardLeashReturning && targetObject != null)
        {
            LockTarget(null);
            return;
        }

        LockTarget(targetObject);
        chaseTarget = targetObject != null;

        if (!chaseTarget)
            return;

        enableRegen = false;
        _returningToSpawn = false;
        if (ctrlAnimState == ControlAnimationState.Idle || ctrlAnimState == ControlAnimationState.Move)
            ctrlAnimState = ControlAnimationState.WaitAttack;
    }

    /// <summary>
    /// Components are fetched before defaultHp and defaultMp read enemyStatus. spawnPoint and
    /// defaultReturnPhase are captured from the placed transform and inspector values, and
    /// StartRegen runs last because its loops read enemyStatus.
    /// </summary>
    private void Start()
    {
        BeginSpawnAggroDelay();
        destinationPosition = transform.position;
        timeToWaitBeforeNextMove = GetNextPatrolWaitDelay();
        animationManager = GetComponent<AnimationManagerEnemy>();
        enemyStatus = GetComponent<EnemyStatus>();
        _enemyIdentity = GetComponent<EnemyIdentity>();
        _enemySupportSkillCaster = GetComponent<EnemySupportSkillCaster>();
        _networkTransform = GetComponent<NetworkTransform>();
        controller = GetComponent<CharacterController>();
        // The remainder 0..250 is mapped onto 0..0.25 seconds: an instance ID with remainder 125
        // gives 125 / 250 * 0.25 = 0.125. Abs is needed because negative IDs give negative
        // remainders.
        _navMeshRepathJitter = (Mathf.Abs(GetInstanceID() % 251)) / 250f * NAV_MESH_REPATH_JITTER_MAX;
        thisTagret = new Target(gameObject);
        _dropItem = GetComponent<DropItem>();
        DelayAttack = StartDelayAttack;
        FlinchValue = StartFlinchValue;
        fadeValue = 1f;
        alphaShader = Shader.Find("Transparent/Diffuse");
        spawnPoint = transform.position;
        defaultReturnPhase = returnPhase;
        defaultHp = enemyStatus.MaxHp;
        defaultMp = enemyStatus.MaxMp;
        SetDefaultColor();
        NormalizeSupportSkillEntries();
        // MoveAround enemies always begin in Waiting, so they wait timeToWaitBeforeNextMove
        // seconds before picking their first patrol point.
        if (behavior == EnemyHelper.EnemyBehavior.MoveAround)
            moveBehavior = MoveAroundBehavior.Waiting;

        StartRegen();
        _isInitialized = true;
        ApplyServerSimulationActiveState();
    }

    /// <summary>
    /// Public so that respawn code can restart the delay. With spawnAggroDelay 10 at time 50,
    /// CanAcquireAggro stays false until 60 unless a hit or miss lifts it first.
    /// </summary>
    public void BeginSpawnAggroDelay()
    {
        _aggroAllowedAt = Time.timeAsDouble + Mathf.Max(0f, spawnAggroDelay);
    }

    /// <summary>
    /// Compared with timeAsDouble so that long sessions keep precision.
    /// </summary>
    public bool CanAcquireAggro => Time.timeAsDouble >= _aggroAllowedAt;

    /// <summary>
    /// Public view of IsCombatSimulationState.
    /// </summary>
    public bool RequiresServerSimulation => IsCombatSimulationState();

    /// <summary>
    /// Any change of target throws away the current NavMesh route, so the next movement tick
    /// rebuilds toward the new goal without waiting for the repath timer.
    /// </summary>
    protected override void OnTargetLockChanged(Target newTarget)
    {
        ResetNavMeshRoute();

        if (newTarget != null)
        {
            EnsureServerSimulationAwakeForCombat();
            return;
        }

        ApplyServerSimulationActiveState();
    }

    private void EnsureServerSimulationAwakeForCombat()
    {
    }

    public void SetServerSimulationActive(bool active)
    {
    }

    private void ApplyServerSimulationActiveState()
    {
    }

    /// <summary>
    /// Skips spawned non-server instances; only the server or an unspawned instance writes the
    /// networked aggro target.
    /// </summary>
    private void ClearNetworkAggroTargetIfAuthoritative()
    {
        if (_enemyIdentity == null)
            return;

        if (_enemyIdentity.isSpawned && !_enemyIdentity.isServer)
            return;

        _enemyIdentity.SetAggroTarget(null);
    }
    /// <summary>
    /// Ежедневная рутина монстра:
    /// 1. Обновление аниматора и состояния
    /// 2. Если монстр - PatrolMob (moveBehavior = MoveAroundBehavior.MoveToNext):
    ///    - Двигается к выбранному месту в границах патруля
    ///    - При достижении места - переключается на Waiting
    /// 3. Если монстр - Waiting (moveBehavior = MoveAroundBehavior.Waiting):
    ///    - Ждет назначенное время (timeToWaitBeforeNextMove)
    ///    - Затем устанавливает новое случайное место назначения
    /// 4. Обработка боевого поведения при наличии цели
    /// </summary>
    private void Update()
    {
        // Spawned client replicas only advance the death fade; the full state machine below runs
        // on the server or on an instance that is not spawned.
        if (!ShouldRunAuthoritativeSimulation())
        {
            UpdateDeathFadePresentation();
            return;
        }

        if (!ShouldRunSimulationTick())
            return;

        if (animationManager != null)
        {
            AnimationManagerEnemy.AnimationHandle state = animationManager.AnimationState;
        }

        // State changes made on the previous tick, such as WaitAttack switching to Attack, are
        // turned into animations before the movement code runs.
        EnemyAnimationState();

        // Once dead, the enemy neither patrols nor moves; EnemyAnimationState above keeps applying
        // the death animation and fade.
        if (ctrlAnimState == ControlAnimationState.Death)
            return;

        // Patrol runs only outside combat: no chase, no target and not walking home. Everything
        // else, including the walk home, goes through EnemyMovementBattle.
        if (behavior == EnemyHelper.EnemyBehavior.MoveAround &&
            !chaseTarget &&
            target == null &&
            !_returningToSpawn)
        {
            if (!HasNearbyPlayerForPatrol())
            {
                ApplyDormantPatrolState();
                return;
            }

            switch (moveBehavior)
            {
                case MoveAroundBehavior.MoveToNext:
                    UpdateMovingToNextPatrolPoint();
                    break;

                case MoveAroundBehavior.Waiting:
                    UpdateWaitingForNextMove();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        else
        {
            EnemyMovementBattle();
        }
    }

    /// <summary>
    /// On a spawned client replica this calls SetLocalStateDriving(false) on the animation manager
    /// each frame and returns false.
    /// </summary>
    private bool ShouldRunAuthoritativeSimulation()
    {
        if (_enemyIdentity == null || !_enemyIdentity.isSpawned || _enemyIdentity.isServer)
            return true;

        animationManager?.SetLocalStateDriving(false);
        return false;
    }

    /// <summary>
    /// Records this frame's delta before any state code reads SimulationDeltaTime.
    /// </summary>
    private bool ShouldRunSimulationTick()
    {
        _simulationDeltaTime = Time.deltaTime;

        return true;
    }

    /// <summary>
    /// True while chasing, walking home, holding a valid target, or in any attack, hurt, cast,
    /// skill or death state.
    /// </summary>
    private bool IsCombatSimulationState()
    {
        return chaseTarget ||
               _returningToSpawn ||
               target != null && target.IsValid ||
               ctrlAnimState == ControlAnimationState.WaitAttack ||
               ctrlAnimState == ControlAnimationState.Attack ||
               ctrlAnimState == ControlAnimationState.TakeAtk ||
               ctrlAnimState == ControlAnimationState.Cast ||
               ctrlAnimState == ControlAnimationState.ActiveSkill ||
               ctrlAnimState == ControlAnimationState.Death;
    }

    /// <summary>
    /// Checks run from the most specific state to the least: patrolling gives 0.2 s, other movement
    /// 0.2 s, idle out of combat 0.25 s, and combat 0.1 s.
    /// </summary>
    private float ResolveDedicatedTickInterval()
    {
        if (IsPatrolSimulationState())
            return DedicatedPatrolTickInterval;

        if (IsMovingSimulationState())
            return DedicatedMovementTickInterval;

        if (!IsCombatSimulationState())
            return DedicatedIdleTickInterval;

        return DedicatedCombatTickInterval;
    }

    /// <summary>
    /// True only when the animation manager already plays the clip that matches Attack or
    /// CriticalAttack, TakeAttack or Death; handles built from those clips are compared with the
    /// current one.
    /// </summary>
    private bool ShouldAdvanceDedicatedCombatAnimation()
    {
        if (animationManager == null)
            return false;

        switch (ctrlAnimState)
        {
            case ControlAnimationState.Attack:
                return animationManager.AnimationState == new AnimationManagerEnemy.AnimationHandle(animationManager.Attack) ||
                       animationManager.AnimationState == new AnimationManagerEnemy.AnimationHandle(animationManager.CriticalAttack);
            case ControlAnimationState.TakeAtk:
                return animationManager.AnimationState == new AnimationManagerEnemy.AnimationHandle(animationManager.TakeAttack);
            case ControlAnimationState.Death:
                return animationManager.AnimationState == new AnimationManagerEnemy.AnimationHandle(animationManager.Death);
            default:
                return false;
        }
    }

    /// <summary>
    /// Move outside patrol, such as chasing or walking home.
    /// </summary>
    private bool IsMovingSimulationState()
    {
        return ctrlAnimState == ControlAnimationState.Move && !IsPatrolSimulationState();
    }

    /// <summary>
    /// Same condition as the patrol branch in Update plus MoveToNext, so a patroller that is
    /// waiting counts as idle.
    /// </summary>
    private bool IsPatrolSimulationState()
    {
        return behavior == EnemyHelper.EnemyBehavior.MoveAround &&
               !chaseTarget &&
               target == null &&
               !_returningToSpawn &&
               HasNearbyPlayerForPatrol() &&
               moveBehavior == MoveAroundBehavior.MoveToNext;
    }

    private bool HasNearbyPlayerForPatrol()
    {
        return true;
    }

    /// <summary>
    /// Without an explicit radius it uses the patrol radius plus 5 with a floor of 20: movePhase 30
    /// gives 35 and movePhase 8 gives 20.
    /// </summary>
    private float ResolvePatrolPlayerActivationRadius()
    {
        if (patrolPlayerActivationRadius > 0f)
            return patrolPlayerActivationRadius;

        float patrolRadius = Mathf.Max(0f, movePhase);
        return Mathf.Max(20f, patrolRadius + 5f);
    }

    /// <summary>
    /// Holds a patroller in Idle and drops its route; a Death state already set is left alone.
    /// </summary>
    private void ApplyDormantPatrolState()
    {
        if (ctrlAnimState != ControlAnimationState.Death)
            ctrlAnimState = ControlAnimationState.Idle;

        moveSpeed = 0f;
        movedir = Vector3.zero;
        ResetNavMeshRoute();
        ApplyAnimationState(animationManager.Idle);
    }

    /// <summary>
    /// Random.Range over floats, times 4: a configured 1..3 gives waits between 4 and 12 seconds.
    /// With both bounds at zero the wait is 0, and the next tick picks a point.
    /// </summary>
    private float GetNextPatrolWaitDelay()
    {
        return UnityEngine.Random.Range(delayNextTargetMin, delayNextTargetMax) *
               PatrolWaitDelayMultiplier;
    }

    /// <summary>
    /// Runs after every Update, so the pose set here is the one replicas show for this frame.
    /// </summary>
    private void LateUpdate()
    {
        ApplyReplicaNetworkSmoothing();
    }

    /// <summary>
    /// Управление анимацией врага по ControlAnimationState
    /// </summary>
    private void EnemyAnimationState()
    {
        // Runs on every authoritative tick, so each branch has to be safe to repeat;
        // ApplyAnimationState makes the animation writes cheap when nothing has changed.
        switch (ctrlAnimState)
        {
            case ControlAnimationState.Idle:
                ApplyAnimationState(animationManager.Idle);

                break;

            case ControlAnimationState.Move:
                ApplyAnimationState(animationManager.Move);

                break;

            // WaitAttack shows Idle while WaitAttack() counts down the delay and decides between a
            // support skill, a basic attack or moving closer.
            case ControlAnimationState.WaitAttack:
                ApplyAnimationState(animationManager.Idle);
                WaitAttack();

                break;

            // The enemy keeps turning toward the target during the swing, and DelayAttack is
            // refilled on every Attack tick, so the next countdown starts fresh once the state
            // leaves Attack.
            case ControlAnimationState.Attack:
                if (target != null)
                    RotateTowardsPosition(target.TargetPosition);

                DelayAttack = StartDelayAttack;

                // checkCritical was rolled in WaitAttack just before this attack began.
                AnimationManagerEnemy.AnimationHandle attackState = checkCritical 
                    ? new AnimationManagerEnemy.AnimationHandle(animationManager.CriticalAttack) 
                    : new AnimationManagerEnemy.AnimationHandle(animationManager.Attack);

                ApplyAnimationState(attackState);

                break;

            case ControlAnimationState.TakeAtk:
                ApplyAnimationState(animationManager.TakeAttack);

                break;

            // This branch repeats on each tick while dead. Untagging, the death animation and
            // disabling the controller do nothing new after the first time, and the fade moves
            // forward each tick once startFade is set.
            case ControlAnimationState.Death:
                if (gameObject.CompareTag("Enemy"))
                    gameObject.tag = "Untagged"; //сделать неактивным
                ApplyAnimationState(animationManager.Death);
                controller.enabled = false; //отключить контроллер управления

                if (startFade) //запуск эффекта плавное растворение смерти
                    DeadTransparentAlpha(speedFade);


                break;

            // Cast and ActiveSkill leave the current animation as it is.
            case ControlAnimationState.Cast:
                break;

            case ControlAnimationState.ActiveSkill:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Writes only when the handle differs, so a state that asks for the same animation every tick
    /// does not reassign it.
    /// </summary>
    private void ApplyAnimationState(AnimationManagerEnemy.AnimationHandle animationState)
    {
        if (animationManager.AnimationState == animationState)
            return;

        animationManager.AnimationState = animationState;
    }

    /// <summary>
    /// Tries 12 random points in the patrol disc around spawnPoint, lifts each to terrain height,
    /// and takes the first one whose flat distance from the enemy reaches the minimum. If all of
    /// them fail, it falls back to a point on the rim and returns false only when even that is too
    /// close.
    /// </summary>
    private bool TrySetRandomPosition()
    {
        float patrolRadius = Mathf.Max(0f, movePhase);

        // With a radius this small, every candidate would count as already reached on arrival.
        if (patrolRadius <= ArriveThreshold)
            return false;

        float minimumDistance =
            ResolveMinimumPatrolDestinationDistance(patrolRadius);
        float minimumDistanceSqr = minimumDistance * minimumDistance;

        for (int attempt = 0; attempt < 12; attempt++)
        {
            float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
            // Radius is drawn uniformly rather than by area, so points come out denser near spawn.
            float radius = UnityEngine.Random.Range(0f, patrolRadius);

            float candidateX = spawnPoint.x + Mathf.Sin(angle) * radius;
            float candidateZ = spawnPoint.z + Mathf.Cos(angle) * radius;

            randomMoveVector =
                ResolvePatrolPositionHeight(candidateX, candidateZ);

            Vector3 candidateDelta = randomMoveVector - transform.position;
            candidateDelta.y = 0f;

            if (candidateDelta.sqrMagnitude < minimumDistanceSqr)
                continue;

            CommitPatrolDestination(candidateDelta);

            return true;
        }

        Vector3 currentOffset = transform.position - spawnPoint;
        currentOffset.y = 0f;

        // Pointing back through spawn toward the far rim gives the longest walk available.
        // Standing 4 units east of spawn with radius 10 gives a point 10 units west of spawn, 14
        // units away. Standing on spawn, a random direction is used instead.
        Vector3 awayDirection =
            currentOffset.sqrMagnitude > 0.0001f
                ? -currentOffset.normalized
                : Quaternion.Euler(
                    0f,
                    UnityEngine.Random.Range(0f, 360f),
                    0f) * Vector3.forward;

        Vector3 fallbackPosition =
            spawnPoint + awayDirection * patrolRadius;

        randomMoveVector = ResolvePatrolPositionHeight(
            fallbackPosition.x,
            fallbackPosition.z);

        Vector3 fallbackDelta = randomMoveVector - transform.position;
        fallbackDelta.y = 0f;

        if (fallbackDelta.sqrMagnitude < minimumDistanceSqr)
            return false;

        CommitPatrolDestination(fallbackDelta);
        return true;
    }

    /// <summary>
    /// Takes the smaller of a speed-based distance and 90% of the farthest a point could be.
    /// Example: movespd 4, minimumPatrolMoveDuration 0.5, ArriveThreshold 0.5, radius 10 at spawn
    /// gives max(0.25, 2) + 0.5 = 2.5 against max(0.75, 9) = 9, so 2.5. The result is at least
    /// ArriveThreshold + 0.25, so an accepted delta is never zero.
    /// </summary>
    private float ResolveMinimumPatrolDestinationDistance(float patrolRadius)
    {
        float moveSpeed = enemyStatus != null
            ? Mathf.Max(0f, enemyStatus.status.movespd)
            : 0f;

        float duration =
            Mathf.Max(0.25f,
                moveSpeed * minimumPatrolMoveDuration);

        float velocityAwareDistance =
            ArriveThreshold + duration;

        float worldDistance =
            patrolRadius +
            FlatDistance(transform.position, spawnPoint);

        float boundedWorldDistance =
            Mathf.Max(
                ArriveThreshold + 0.25f,
                worldDistance * 0.9f);

        return Mathf.Min(
            velocityAwareDistance,
            boundedWorldDistance);
    }

    /// <summary>
    /// Outside the patrol terrain the enemy's current height is kept. Inside, the terrain height is
    /// sampled and the terrain's world Y added, because SampleHeight returns height relative to the
    /// terrain.
    /// </summary>
    private Vector3 ResolvePatrolPositionHeight(float x, float z)
    {
        float y = transform.position.y;

        bool insidePatrolTerrain =
            IsInsidePatrolTerrain(x, z);

        if (insidePatrolTerrain)
        {
            y = patrolTerrain.SampleHeight(
                new Vector3(x, 0f, z)) +
                patrolTerrain.transform.position.y;
        }

        return new Vector3(x, y, z);
    }
    
    /// <summary>
    /// Checks the point against the terrain's axis-aligned XZ rectangle, edges included. With no
    /// terrain or terrain data the result is false, so heights stay flat.
    /// </summary>
    private bool IsInsidePatrolTerrain(float x, float z)
    {
        if (patrolTerrain == null ||
            patrolTerrain.terrainData == null)
            return false;

        Vector3 origin = patrolTerrain.GetPosition();
        Vector3 size = patrolTerrain.terrainData.size;

        return x >= origin.x &&
               x <= origin.x + size.x &&
               z >= origin.z &&
               z <= origin.z + size.z;
    }

    /// <summary>
    /// lookDirection is never zero here, because both callers first compare it with a minimum
    /// distance above zero. Stuck tracking and the old route are reset so progress is measured
    /// toward the new goal.
    /// </summary>
    private void CommitPatrolDestination(Vector3 lookDirection)
    {
        targetRotation = Quaternion.LookRotation(lookDirection);
        destinationPosition = randomMoveVector;
        _stuckTimer = 0f;
        _lastProgressPos = transform.position;
        ResetNavMeshRoute();
    }

    private static float FlatDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    /// <summary>
    /// Grows with the controller: radius 0.5 gives 0.625, radius 0.2 is raised to the floor of
    /// 0.35; without a controller it is 0.5.
    /// </summary>
    private float ArriveThreshold => controller != null ? Mathf.Max(0.35f, controller.radius * 1.25f) : 0.5f;

    /// <summary>
    /// Рутина монстра на патруле:
    /// 1. Рассчитывает дистанцию до целевого места
    /// 2. При достижении места назначения - переключается на Waiting
    /// 3. Если режим Move - корректирует вектор движения для избежания препятствий
    /// </summary>
    private void UpdateMovingToNextPatrolPoint()
    {
        // Arrival switches to Waiting with a new delay and clears all motion, so no drift is left
        // over into the wait.
        destinationDistance = FlatDistance(destinationPosition, transform.position);

        if (destinationDistance <= ArriveThreshold)
        {
            timeToWaitBeforeNextMove = GetNextPatrolWaitDelay();
            moveBehavior = MoveAroundBehavior.Waiting;
            ctrlAnimState = ControlAnimationState.Idle;

            moveSpeed = 0f;
            movedir = Vector3.zero;
            ApplyAnimationState(animationManager.Idle);

            return;
        }

        // Only the Move state steers. Ready, DirectDrop and Unavailable supply a direction, while
        // Pending or Unreachable keep horizontal speed at zero until a route exists.
        if (ctrlAnimState == ControlAnimationState.Move)
        {
            NavMeshRouteStatus patrolMovementStatus =
                ResolveServerMovementDirection(destinationPosition, out Vector3 navMeshMovement);
            if (patrolMovementStatus == NavMeshRouteStatus.Ready ||
                patrolMovementStatus == NavMeshRouteStatus.DirectDrop ||
                patrolMovementStatus == NavMeshRouteStatus.Unavailable)
            {
                if (navMeshMovement.sqrMagnitude > 0.0001f)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(navMeshMovement);
                    // Turns quickly toward the route direction: at 60 ticks per second the lerp
                    // factor is about 25 / 60 ≈ 0.42 per tick.
                    transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation, SimulationDeltaTime * 25f);
                    Vector3 navigationDirection = navMeshMovement.normalized;

                    movedir.x = navigationDirection.x * moveSpeed;
                    movedir.z = navigationDirection.z * moveSpeed;
                }
                else
                {
                    movedir.x = 0f;
                    movedir.z = 0f;
                }
            }
            else
            {
                movedir.x = 0f;
                movedir.z = 0f;
            }
        }
        else
        {
            // Outside Move, horizontal velocity fades toward zero over several ticks instead of
            // stopping at once.
            movedir = Vector3.Lerp(movedir, Vector3.zero, SimulationDeltaTime * 10f);
        }

        // Gravity of 20 units per second squared is added into movedir.y on every tick.
        movedir.y -= 20f * SimulationDeltaTime;

        MoveCharacterController(movedir * SimulationDeltaTime);

        // Every 2 seconds the flat distance from the last checkpoint is measured. Less than 0.15
        // units counts as stuck, so the enemy gives up this point and waits for a new one; the
        // checkpoint and timer are reset either way.
        _stuckTimer += SimulationDeltaTime;
        const float stuckThreshold = 2;
        if (_stuckTimer >= stuckThreshold)
        {
            float movedDist = FlatDistance(_lastProgressPos, transform.position);

            if (movedDist < 0.15f)
            {
                ctrlAnimState = ControlAnimationState.Idle;
                moveBehavior = MoveAroundBehavior.Waiting;
                timeToWaitBeforeNextMove = GetNextPatrolWaitDelay();
                moveSpeed = 0f;
                movedir = Vector3.zero;
                ApplyAnimationState(animationManager.Idle);
            }

            _lastProgressPos = transform.position;
            _stuckTimer = 0f;
        }
    }

    /// <summary>
    /// Рутина монстра в режиме ожидания:
    /// 1. Монстр стоит на месте и ждет назначенное время
    /// 2. Каждый кадр уменьшает таймер ожидания на Time.deltaTime
    /// 3. Когда таймер истекает - вычисляет новое случайное место и переключается на Move
    /// </summary>
    private void UpdateWaitingForNextMove()
    {
        // Once the countdown passes zero a new point is picked. If none qualifies, the wait starts
        // over instead of walking in place.
        timeToWaitBeforeNextMove -= SimulationDeltaTime;

        if (timeToWaitBeforeNextMove < 0)
        {
            if (TrySetRandomPosition())
            {
                moveBehavior = MoveAroundBehavior.MoveToNext;
                ctrlAnimState = ControlAnimationState.Move;
                // moveSpeed has to be set here because UpdateMovingToNextPatrolPoint multiplies
                // the route direction by it.
                moveSpeed = enemyStatus.status.movespd;
                movedir = Vector3.zero;
            }
            else
            {
                timeToWaitBeforeNextMove = GetNextPatrolWaitDelay();
                moveBehavior = MoveAroundBehavior.Waiting;
                ctrlAnimState = ControlAnimationState.Idle;
                moveSpeed = 0f;
                movedir = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Боевая рутина монстра:
    /// 1. Если есть цель (chaseTarget или target != null):
    ///    - Выбирает цель врагу при необходимости
    ///    - Вычисляет дистанцию до цели
    ///    - При близости - ставит WaitAttack (ждет момент атаки)
    ///    - При удалении - возвращается к стартовой позиции
    /// 2. Каждый кадр обновляет вектор движения (movedir) для движения в нужном направлении
    /// 3. Применяет гравитацию если персонаж не на земле
    /// </summary>
    private void EnemyMovementBattle()
    {
        // A chase whose target is missing, invalid or at zero HP turns into a return home at once.
        if (chaseTarget)
        {
            if (target == null || !target.IsValid || !IsCurrentTargetAlive())
            {
                ClearAggroAndReturnToSpawn();
                return;
            }
        }

        // The goal is the target while chasing and spawn otherwise; the range, facing and movement
        // code below all measure against it.
        var targetMove = chaseTarget ? target.TargetPosition : spawnPoint;

        // состояние :дистанции до цели
        destinationDistance = GetDistance(targetMove, transform.position);

        //-------------Проверка дистанции-------------------- (AttackPosition)  5

        var destinationPositionCorrect = destinationDistance <= enemyStatus.status.atkRange;
        // In attack range a chaser stops and waits to attack. Out of range it moves, but Attack,
        // TakeAtk, Cast, ActiveSkill and Death are left alone, so running animations are not cut
        // short.
        if (chaseTarget)
        {
            if (destinationPositionCorrect)
            {
                // моб не агриться в свой attackPosition.
                if (ctrlAnimState == ControlAnimationState.Move ||
                    ctrlAnimState == ControlAnimationState.Idle)
                {
                    ctrlAnimState = ControlAnimationState.WaitAttack;
                }

                moveSpeed = 0f;
            }
            else
            {
                if (ctrlAnimState == ControlAnimationState.Move ||
                    ctrlAnimState == ControlAnimationState.Idle ||
                    ctrlAnimState == ControlAnimationState.WaitAttack)
                {
                    ctrlAnimState = ControlAnimationState.Move;
                }

                moveSpeed = enemyStatus.status.movespd;
            }
        }
        else
        {
            // Not chasing, being in range means standing within atkRange of spawn. The walk home
            // ends here, both return flags are cleared and returnPhase goes back to its default.
            if (destinationPositionCorrect)
            {
                // стоим в центре

                if (ctrlAnimState == ControlAnimationState.Move ||
                    ctrlAnimState == ControlAnimationState.Idle)
                {
                    ctrlAnimState = ControlAnimationState.Idle;
                }

                moveSpeed = 0f;

                returnPhase = defaultReturnPhase;
                _returningToSpawn = false;
                _hardLeashReturning = false;

                // включаем реген если стоим в точке.
                if (enableRegen)
                {
                    // стоим в центре
                    destinationPosition = transform.position;
                    LockTarget(null);
                }
            }
            else
            {
                if (ctrlAnimState == ControlAnimationState.Move ||
                    ctrlAnimState == ControlAnimationState.Idle ||
                    ctrlAnimState == ControlAnimationState.WaitAttack)
                {
                    ctrlAnimState = ControlAnimationState.Move;
                }

                moveSpeed = enemyStatus.status.movespd;
            }
        }

        // всегда смотрим на цель
        if (ctrlAnimState != ControlAnimationState.Move)
        {
            // In Move, the steering below turns the enemy toward the next route corner instead.
            RotateTowardsPosition(targetMove);
        }


        //--------------------Проверка радиуса отхода---- (returnPhase) 10

        // distance from spawn point to monster actual position
        var distanceFromSpawn = GetDistance(spawnPoint, transform.position);

        // Catastrophic-only guard for broken NavMesh/path state. Normal aggro radius is still unbounded.
        if (distanceFromSpawn > ResolveHardLeashDistance() && !_hardLeashReturning)
            BeginHardReturnToSpawn();

        // A hit or miss in the last 5 seconds holds off the soft leash so a fight in progress
        // keeps going. The hard leash check above does not wait for this.
        bool hasRecentCombatContact =
            Time.timeAsDouble - _lastCombatContactAt <= RECENT_COMBAT_CONTACT_LEASH_GRACE_SECONDS;

        // moving back(115 > 5)
        if (distanceFromSpawn > returnPhase && !hasRecentCombatContact)
        {
            // A chaser breaks off, and an enemy not yet returning starts to. Regen parking is
            // turned on only if the prefab allows some regen.
            if (chaseTarget || !_returningToSpawn)
            {
                if (regenHP || regenMP)
                    enableRegen = true;

                BeginReturnToSpawnFromLeashBreak();
            }
        }

        //--------------Движение----------------------

        if (ctrlAnimState == ControlAnimationState.Move)
        {
            // Same steering as patrol, except turning goes through RotateTowardsPosition at
            // RotationSpeed degrees per second toward the next corner.
            NavMeshRouteStatus movementStatus =
                ResolveServerMovementDirection(targetMove, out Vector3 navMeshMovement);
            if (movementStatus == NavMeshRouteStatus.Ready ||
                movementStatus == NavMeshRouteStatus.DirectDrop ||
                movementStatus == NavMeshRouteStatus.Unavailable)
            {
                if (navMeshMovement.sqrMagnitude > 0.0001f)
                {
                    RotateTowardsPosition(transform.position + navMeshMovement);
                    Vector3 navigationDirection = navMeshMovement.normalized;

                    movedir.x = navigationDirection.x * moveSpeed;
                    movedir.z = navigationDirection.z * moveSpeed;
                }
                else
                {
                    movedir.x = 0f;
                    movedir.z = 0f;
                }
            }
            else
            {
                movedir.x = 0f;
                movedir.z = 0f;
            }
        }
        else
        {
            movedir = Vector3.Lerp(movedir, Vector3.zero, SimulationDeltaTime * 10f);
        }

        movedir.y -= 20f * SimulationDeltaTime;
        MoveCharacterController(movedir * SimulationDeltaTime);
    }

    /// <summary>
    /// Returns a flat direction and a status. Off the server it returns the straight line as
    /// Unavailable. A rebuild is tried when the route is missing or finished or the goal moved 1.5
    /// units or more, but not before _nextNavMeshRepathAt. After that the next corner is used if
    /// there is one. Direct drop and Unavailable fall back to the straight line, and any other
    /// status gives a zero direction so the enemy waits.
    /// </summary>
    private NavMeshRouteStatus ResolveServerMovementDirection(Vector3 destination, out Vector3 direction)
    {
        direction = destination - transform.position;
        direction.y = 0f;

        if (!ShouldUseServerNavMeshRouting())
            return NavMeshRouteStatus.Unavailable;

        double now = Time.realtimeSinceStartupAsDouble;
        bool destinationChanged =
            !_hasNavMeshRouteDestination ||
            FlatSqrDistance(destination, _navMeshRouteDestination) >=
            NAV_MESH_DESTINATION_MOVE_THRESHOLD * NAV_MESH_DESTINATION_MOVE_THRESHOLD;
        bool routeMissingOrComplete =
            !_hasNavMeshRoute ||
            _navMeshCornerIndex >= _navMeshCornerCount;

        if ((routeMissingOrComplete || destinationChanged) && now >= _nextNavMeshRepathAt)
        {
            _lastNavMeshRouteStatus = RebuildNavMeshRoute(destination, now);
        }

        if (_hasNavMeshRoute && TryGetNavMeshRouteDirection(out direction))
            return NavMeshRouteStatus.Ready;

        if (_isUsingDirectDrop && _lastNavMeshRouteStatus == NavMeshRouteStatus.DirectDrop)
        {
            direction = destination - transform.position;
            direction.y = 0f;
            return NavMeshRouteStatus.DirectDrop;
        }

        if (_lastNavMeshRouteStatus == NavMeshRouteStatus.Unavailable)
        {
            direction = destination - transform.position;
            direction.y = 0f;
            return NavMeshRouteStatus.Unavailable;
        }

        direction = Vector3.zero;
        return _lastNavMeshRouteStatus;
    }

    private bool ShouldUseServerNavMeshRouting()
    {
        return _enemyIdentity != null &&
               _enemyIdentity.isSpawned &&
               _enemyIdentity.isServer;
    }

    private NavMeshRouteStatus RebuildNavMeshRoute(Vector3 destination, double now)
    {
        // Until the NavMesh has been found under the enemy once, attempts are skipped until the
        // 5-second availability retry time.
        if (!_navMeshContextConfirmed && now < _nextNavMeshAvailabilityCheckAt)
            return NavMeshRouteStatus.Unavailable;

        // Over budget, an ongoing direct drop continues. Otherwise Pending keeps the enemy
        // standing, and since the repath time is not moved, the next tick tries again.
        if (!TryConsumeNavMeshPathBudget(now))
            return _isUsingDirectDrop
                ? NavMeshRouteStatus.DirectDrop
                : NavMeshRouteStatus.Pending;

        // A direct drop in progress continues without sampling, as long as
        // ShouldContinueDirectDrop still holds.
        if (ShouldContinueDirectDrop(destination))
            return SetDirectDropRoute(destination, now);

        _isUsingDirectDrop = false;

        // If the enemy cannot be snapped within 2.5 units before the NavMesh was ever found, there
        // may be no NavMesh here. The result is Unavailable, which lets movement go straight, and
        // the next attempt waits 5 seconds. After the NavMesh has been found once, the same
        // failure counts as Unreachable with a 2-second retry.
        if (!NavMesh.SamplePosition(
                transform.position,
                out NavMeshHit startHit,
                NAV_MESH_SAMPLE_DISTANCE,
                NavMesh.AllAreas))
        {
            if (!_navMeshContextConfirmed)
            {
                _nextNavMeshAvailabilityCheckAt = now + NAV_MESH_AVAILABILITY_RETRY_INTERVAL;
                NavMeshRouteStatus unavailableStatus = RegisterNavMeshRouteFailure(
                    NavMeshRouteStatus.Unavailable,
                    now);
                _nextNavMeshRepathAt = _nextNavMeshAvailabilityCheckAt;
                return unavailableStatus;
            }

            return RegisterNavMeshRouteFailure(NavMeshRouteStatus.Unreachable, now);
        }

        _navMeshContextConfirmed = true;

        if (!NavMesh.SamplePosition(
                destination,
                out NavMeshHit endHit,
                NAV_MESH_SAMPLE_DISTANCE,
                NavMesh.AllAreas))
        {
            return RegisterNavMeshRouteFailure(NavMeshRouteStatus.Unreachable, now);
        }

        // A drop from a ledge straight toward a lower target is preferred to walking around when
        // CanStartDirectDrop allows it.
        if (CanStartDirectDrop(startHit.position, endHit.position, destination))
            return SetDirectDropRoute(destination, now);

        EnsureNavMeshRouteBuffers();
        _navMeshPath.ClearCorners();

        // Only a complete path is accepted; a partial path counts as unreachable.
        if (!NavMesh.CalculatePath(
                startHit.position,
                endHit.position,
                NavMesh.AllAreas,
                _navMeshPath) ||
            _navMeshPath.status != NavMeshPathStatus.PathComplete)
        {
            return RegisterNavMeshRouteFailure(NavMeshRouteStatus.Unreachable, now);
        }

        int cornerCount = _navMeshPath.GetCornersNonAlloc(_navMeshCorners);
        // Fewer than 2 corners leaves no segment to walk, and a full buffer may have been cut
        // short.
        if (cornerCount < 2 || cornerCount >= _navMeshCorners.Length)
            return RegisterNavMeshRouteFailure(NavMeshRouteStatus.Unreachable, now);

        _navMeshCornerCount = cornerCount;
        // Corner 0 is the snapped start point itself, so walking begins at corner 1.
        _navMeshCornerIndex = 1;
        _navMeshRouteDestination = destination;
        _hasNavMeshRouteDestination = true;
        _hasNavMeshRoute = true;
        // At now 100 with jitter 0.1, no rebuild is tried before 100.85, even if the route runs
        // out or the goal moves earlier.
        _nextNavMeshRepathAt = now + NAV_MESH_REPATH_INTERVAL + _navMeshRepathJitter;
        return NavMeshRouteStatus.Ready;
    }

    /// <summary>
    /// Drops the route and any direct drop and delays the next attempt: 2 seconds plus jitter for
    /// Unreachable, 0.75 seconds plus jitter otherwise.
    /// </summary>
    private NavMeshRouteStatus RegisterNavMeshRouteFailure(
        NavMeshRouteStatus status,
        double now)
    {
        _hasNavMeshRoute = false;
        _navMeshCornerCount = 0;
        _navMeshCornerIndex = 0;
        _isUsingDirectDrop = false;

        float retryInterval = status == NavMeshRouteStatus.Unreachable
            ? NAV_MESH_UNREACHABLE_RETRY_INTERVAL
            : NAV_MESH_REPATH_INTERVAL;
        _nextNavMeshRepathAt = now + retryInterval + _navMeshRepathJitter;
        return status;
    }

    /// <summary>
    /// Only continues a direct drop during a chase: the enemy must still be more than
    /// ArriveThreshold above the goal, within 10 flat units of it, with nothing hit along the flat
    /// line.
    /// </summary>
    private bool ShouldContinueDirectDrop(Vector3 destination)
    {
        if (!_isUsingDirectDrop || !chaseTarget)
            return false;

        float heightDrop = transform.position.y - destination.y;
        Vector3 offset = destination - transform.position;
        offset.y = 0f;

        return heightDrop > ArriveThreshold &&
               offset.sqrMagnitude <=
               NAV_MESH_DIRECT_DROP_MAX_HORIZONTAL_DISTANCE *
               NAV_MESH_DIRECT_DROP_MAX_HORIZONTAL_DISTANCE &&
               HasDirectDropClearance(offset);
    }

    /// <summary>
    /// Needs a chase and a controller. Both the height to the target and the height between the
    /// snapped start and landing points must be 1.5 to 12 units, and the flat gap between those
    /// points must be more than ArriveThreshold and at most 10. A ledge 4 units above a target 6
    /// units away qualifies if the clearance ray hits nothing.
    /// </summary>
    private bool CanStartDirectDrop(
        Vector3 startPosition,
        Vector3 landingPosition,
        Vector3 destination)
    {
        if (!chaseTarget || controller == null)
            return false;

        float verticalToTarget = transform.position.y - destination.y;
        float verticalToLanding = startPosition.y - landingPosition.y;
        if (verticalToTarget < NAV_MESH_DIRECT_DROP_MIN_HEIGHT ||
            verticalToTarget > NAV_MESH_DIRECT_DROP_MAX_HEIGHT ||
            verticalToLanding < NAV_MESH_DIRECT_DROP_MIN_HEIGHT ||
            verticalToLanding > NAV_MESH_DIRECT_DROP_MAX_HEIGHT)
        {
            return false;
        }

        Vector3 flatDirection = landingPosition - startPosition;
        flatDirection.y = 0f;
        float flatDistance = flatDirection.magnitude;
        if (flatDistance <= ArriveThreshold ||
            flatDistance > NAV_MESH_DIRECT_DROP_MAX_HORIZONTAL_DISTANCE)
        {
            return false;
        }

        return HasDirectDropClearance(flatDirection);
    }

    /// <summary>
    /// Casts from the controller centre along the flat direction for its full length, ignoring
    /// triggers. Any hit on the default layers blocks the drop, and a zero-length direction is
    /// refused.
    /// </summary>
    private bool HasDirectDropClearance(Vector3 flatDirection)
    {
        if (controller == null)
            return false;

        float distance = flatDirection.magnitude;
        if (distance <= 0.0001f)
            return false;

        Vector3 origin = transform.TransformPoint(controller.center);
        Vector3 direction = flatDirection / distance;

        return !Physics.Raycast(
            origin,
            direction,
            distance,
            Physics.DefaultRaycastLayers,
            QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Clears the corners but keeps a destination, so a goal that moves 1.5 units or more still
    /// forces a rebuild. The repath timer restarts as it does for a normal route.
    /// </summary>
    private NavMeshRouteStatus SetDirectDropRoute(Vector3 destination, double now)
    {
        _navMeshPath?.ClearCorners();
        _navMeshCornerCount = 0;
        _navMeshCornerIndex = 0;
        _hasNavMeshRoute = false;
        _isUsingDirectDrop = true;
        _navMeshRouteDestination = destination;
        _hasNavMeshRouteDestination = true;
        _nextNavMeshRepathAt = now + NAV_MESH_REPATH_INTERVAL + _navMeshRepathJitter;
        return NavMeshRouteStatus.DirectDrop;
    }

    /// <summary>
    /// Skips every corner already within reach. Middle corners use the larger of ArriveThreshold
    /// and 1.25 times this tick's step, so speed 6 at a 0.1 s tick gives 0.75; the last corner
    /// needs ArriveThreshold. When every corner is passed it clears the route and returns false,
    /// which lets ResolveServerMovementDirection rebuild.
    /// </summary>
    private bool TryGetNavMeshRouteDirection(out Vector3 direction)
    {
        while (_navMeshCornerIndex < _navMeshCornerCount)
        {
            float width = _navMeshCornerIndex == _navMeshCornerCount - 1
                ? ArriveThreshold
                : Mathf.Max(ArriveThreshold, moveSpeed * SimulationDeltaTime * 1.25f);

            if (FlatSqrDistance(
                    transform.position,
                    _navMeshCorners[_navMeshCornerIndex]) > width * width)
            {
                break;
            }

            _navMeshCornerIndex++;
        }

        if (_navMeshCornerIndex >= _navMeshCornerCount)
        {
            _hasNavMeshRoute = false;
            direction = Vector3.zero;
            return false;
        }

        direction = _navMeshCorners[_navMeshCornerIndex] - transform.position;
        direction.y = 0f;
        return direction.sqrMagnitude > 0.0001f;
    }

    /// <summary>
    /// Allocated on the first route, so enemies that never path hold no buffers.
    /// </summary>
    private void EnsureNavMeshRouteBuffers()
    {
        if (_navMeshPath != null)
            return;

        _navMeshPath = new NavMeshPath();
        _navMeshCorners = new Vector3[NAV_MESH_CORNER_BUFFER_SIZE];
    }

    /// <summary>
    /// Also zeroes the repath time, so the next movement tick may rebuild at once, limited only by
    /// the shared budget.
    /// </summary>
    private void ResetNavMeshRoute()
    {
        _navMeshPath?.ClearCorners();
        _navMeshCornerCount = 0;
        _navMeshCornerIndex = 0;
        _hasNavMeshRoute = false;
        _hasNavMeshRouteDestination = false;
        _isUsingDirectDrop = false;
        _nextNavMeshRepathAt = 0d;
        _lastNavMeshRouteStatus = NavMeshRouteStatus.Pending;
    }

    /// <summary>
    /// Shared by all enemies. The one-second window restarts when it is unset, when the clock went
    /// backwards, or after a full second, and the frame counter restarts on each new frame. The
    /// ninth request in one frame, or the 129th in one window, is refused.
    /// </summary>
    private static bool TryConsumeNavMeshPathBudget(double now)
    {
        if (_navMeshPathBudgetWindowStartedAt <= 0d ||
            now < _navMeshPathBudgetWindowStartedAt ||
            now - _navMeshPathBudgetWindowStartedAt >= 1d)
        {
            _navMeshPathBudgetWindowStartedAt = now;
            _navMeshPathBuildsThisSecond = 0;
        }

        if (_navMeshPathBudgetFrame != Time.frameCount)
        {
            _navMeshPathBudgetFrame = Time.frameCount;
            _navMeshPathBuildsThisFrame = 0;
        }

        if (_navMeshPathBuildsThisFrame >= NAV_MESH_MAX_PATH_BUILDS_PER_FRAME ||
            _navMeshPathBuildsThisSecond >= NAV_MESH_MAX_PATH_BUILDS_PER_SECOND)
        {
            return false;
        }

        _navMeshPathBuildsThisFrame++;
        _navMeshPathBuildsThisSecond++;
        return true;
    }

    /// <summary>
    /// Unavailable: no usable NavMesh, so move straight. Pending: nothing built yet or over budget.
    /// Ready: following corners. DirectDrop: walking straight off a ledge. Unreachable: sampling or
    /// path building failed.
    /// </summary>
    internal enum NavMeshRouteStatus
    {
        Unavailable,
        Pending,
        Ready,
        DirectDrop,
        Unreachable
    }

    /// <summary>
    /// Squared flat distance, used to compare against squared thresholds without a square root.
    /// </summary>
    private static float FlatSqrDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// Soft leash break. Unlike ClearAggroAndReturnToSpawn it keeps the last attacker, damage
    /// contributions and the widened returnPhase, and a hit on the way home turns the chase back on
    /// through ResumeChaseAfterCombatContact.
    /// </summary>
    private void BeginReturnToSpawnFromLeashBreak()
    {
        ClearNetworkAggroTargetIfAuthoritative();
        LockTarget(null);
        chaseTarget = false;
        _returningToSpawn = true;
        moveSpeed = 0f;
        movedir = Vector3.zero;
        if (ctrlAnimState != ControlAnimationState.Death)
            ctrlAnimState = ControlAnimationState.Idle;
    }

    /// <summary>
    /// With defaultReturnPhase 30 and hardLeashDistance 0, a normal enemy gets 60 and a raid boss
    /// 30. hardLeashDistance 80 replaces both because it is more than 30, while 20 is ignored. With
    /// defaultReturnPhase 0 the result is 10 unless hardLeashDistance is positive.
    /// </summary>
    private float ResolveHardLeashDistance()
    {
        float spawnClampStart = Mathf.Max(0f, defaultReturnPhase);
        float multiplier = enemyStatus != null &&
                           enemyStatus.monsterGrade == EnemyHelper.MonsterGrade.RaidBoss
            ? RAID_BOSS_HARD_LEASH_MULTIPLIER
            : DEFAULT_HARD_LEASH_MULTIPLIER;
        float resolvedMultipliedDistance = spawnClampStart > 0f
            ? spawnClampStart * multiplier
            : MIN_HARD_LEASH_DISTANCE;

        return hardLeashDistance > spawnClampStart
            ? hardLeashDistance
            : resolvedMultipliedDistance;
    }

    /// <summary>
    /// Forced return. It also drops the route and forgets recent combat contact so the soft-leash
    /// grace cannot hold the enemy, and the hard-leash flag makes incoming damage and new aggro be
    /// refused until it gets home.
    /// </summary>
    private void BeginHardReturnToSpawn()
    {
        ClearNetworkAggroTargetIfAuthoritative();
        LockTarget(null);
        chaseTarget = false;
        _returningToSpawn = true;
        _hardLeashReturning = true;
        enableRegen = regenHP || regenMP;
        returnPhase = defaultReturnPhase;
        _lastCombatContactAt = double.NegativeInfinity;
        ResetNavMeshRoute();
        moveSpeed = 0f;
        movedir = Vector3.zero;
        ctrlAnimState = ControlAnimationState.Idle;
    }

    /// <summary>
    /// Skips the call for a disabled controller, as after death, for a zero delta, and for a purely
    /// downward delta while grounded, so a standing enemy makes no Move call.
    /// </summary>
    private void MoveCharacterController(Vector3 delta)
    {
        if (controller == null || !controller.enabled)
            return;

        if (delta.sqrMagnitude <= 0f)
            return;

        if (controller.isGrounded && delta.x == 0f && delta.z == 0f && delta.y <= 0f)
            return;

        controller.Move(delta);
    }

    /// <summary>
    /// Turns at most RotationSpeed times the tick delta degrees per call and ignores height; a
    /// target straight above or below leaves rotation unchanged.
    /// </summary>
    private void RotateTowardsPosition(Vector3 destination)
    {
        Vector3 direction = destination - transform.position;
        direction.y = 0f;

        if (direction.sqrMagnitude < 0.0001f)
            return;

        Quaternion targetRotation = Quaternion.LookRotation(direction.normalized);
        float rotationSpeedDegrees = RotationSpeed * SimulationDeltaTime;
        transform.rotation = Quaternion.RotateTowards(
            transform.rotation,
            targetRotation,
            rotationSpeedDegrees);
    }

    /// <summary>
    /// Replica only, and only when the NetworkTransform is not owner-authoritative. The first frame
    /// starts from the current transform, a gap of 5 units or more snaps, and otherwise position is
    /// SmoothDamped and rotation slerped with alpha 1 − e^(−15·dt), about 0.22 per frame at 60 fps.
    /// Unscaled time keeps easing going when the time scale changes.
    /// </summary>
    private void ApplyReplicaNetworkSmoothing()
    {
        if (_enemyIdentity == null ||
            !_enemyIdentity.isSpawned ||
            _enemyIdentity.isServer ||
            _networkTransform == null ||
            _networkTransform.ownerAuth)
        {
            _replicaSmoothingInitialized = false;
            return;
        }

        Vector3 latestPosition = _networkTransform.latestReadPosition;
        Quaternion latestRotation = _networkTransform.latestReadRotation;

        if (!_replicaSmoothingInitialized)
        {
            _replicaSmoothedPosition = transform.position;
            _replicaSmoothedRotation = transform.rotation;
            _replicaPositionVelocity = Vector3.zero;
            _replicaSmoothingInitialized = true;
        }

        const float teleportDistance = ReplicaTeleportDistance;
        if ((latestPosition - _replicaSmoothedPosition).sqrMagnitude >=
            teleportDistance * teleportDistance)
        {
            _replicaSmoothedPosition = latestPosition;
            _replicaSmoothedRotation = latestRotation;
            _replicaPositionVelocity = Vector3.zero;
            transform.SetPositionAndRotation(latestPosition, latestRotation);
            return;
        }

        float deltaTime = Time.unscaledDeltaTime;
        _replicaSmoothedPosition = Vector3.SmoothDamp(
            _replicaSmoothedPosition,
            latestPosition,
            ref _replicaPositionVelocity,
            ReplicaPositionSmoothTime,
            Mathf.Infinity,
            deltaTime);

        const float rotationSmoothing = ReplicaRotationSharpness;
        float alpha = 1f - Mathf.Exp(-rotationSmoothing * deltaTime);
        _replicaSmoothedRotation = Quaternion.Slerp(
            _replicaSmoothedRotation,
            latestRotation,
            alpha);

        transform.SetPositionAndRotation(
            _replicaSmoothedPosition,
            _replicaSmoothedRotation);
    }

    /// <summary>
    /// Full disengage. Unlike the soft leash break it also forgets the last attacker and all damage
    /// contributions and resets returnPhase, so reward credit starts from zero if combat resumes.
    /// </summary>
    public void ClearAggroAndReturnToSpawn()
    {
        ClearNetworkAggroTargetIfAuthoritative();
        LockTarget(null);
        chaseTarget = false;
        enableRegen = regenHP || regenMP;
        _returningToSpawn = true;
        _hardLeashReturning = false;
        ClearLastAttacker();
        ClearDamageContributions();
        _lastCombatContactAt = double.NegativeInfinity;
        returnPhase = defaultReturnPhase;
        moveSpeed = 0f;
        movedir = Vector3.zero;
        if (ctrlAnimState != ControlAnimationState.Death)
            ctrlAnimState = ControlAnimationState.Idle;
        ApplyServerSimulationActiveState();
    }

    /// <summary>
    /// Starts at most one loop per resource; each runs until StopRegen cancels it on death or
    /// destroy.
    /// </summary>
    private void StartRegen()
    {
        if (_hpRegenCts == null && regenHP)
        {
            _hpRegenCts = new CancellationTokenSource();
            RegenHpAsync(_hpRegenCts.Token).Forget();
        }

        if (_mpRegenCts == null && regenMP)
        {
            _mpRegenCts = new CancellationTokenSource();
            RegenMpAsync(_mpRegenCts.Token).Forget();
        }
    }

    private void StopRegen()
    {
        CancelAndDispose(ref _hpRegenCts);
        CancelAndDispose(ref _mpRegenCts);
    }

    /// <summary>
    /// Cancelling before disposing ends the awaiting loop with OperationCanceledException, which
    /// the loop catches; the field is nulled so StartRegen may create a new source.
    /// </summary>
    private static void CancelAndDispose(ref CancellationTokenSource cts)
    {
        if (cts == null) return;
        if (!cts.IsCancellationRequested) cts.Cancel();
        cts.Dispose();
        cts = null;
    }

    /// <summary>
    /// Every 5 seconds, measures elapsed time on PlayerStatus.TimeProvider and adds rate times
    /// elapsed to a fractional accumulator, restoring whole points only. With hpRegenTime 2 the
    /// rate is 0.125 per second: the first tick reaches 0.625 and restores nothing, the second
    /// reaches 1.25, restores 1 HP and keeps 0.25. Time that passes while regen is blocked is
    /// dropped, not saved up.
    /// </summary>
    private async UniTaskVoid RegenHpAsync(CancellationToken token)
    {
        _lastHpRegenTime = PlayerStatus.TimeProvider.Now;

        try
        {
            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(5), cancellationToken: token);

                var now = PlayerStatus.TimeProvider.Now;
                float deltaTime = (float)(now - _lastHpRegenTime);
                _lastHpRegenTime = now;

                if (CanRegenerate() &&
                    regenHP &&
                    enemyStatus.status.hp < enemyStatus.MaxHp)
                {
                    float regenRatePerSecond =
                        EnemyRegenSpeedMultiplier /
                        Mathf.Max(0.01f, hpRegenTime);

                    _hpRegenAccumulator += regenRatePerSecond * deltaTime;

                    int points = Mathf.FloorToInt(_hpRegenAccumulator);
                    if (points > 0)
                    {
                        _hpRegenAccumulator -= points;

                        enemyStatus.status.hp = Mathf.Min(
                            enemyStatus.MaxHp,
                            enemyStatus.status.hp + points);

                        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
                        SyncHealthState();
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Same scheme as HP on a 2-second period: with mpRegenTime 2 each tick adds 0.25, so one MP
    /// comes back every 8 seconds.
    /// </summary>
    private async UniTaskVoid RegenMpAsync(CancellationToken token)
    {
        _lastMpRegenTime = PlayerStatus.TimeProvider.Now;

        try
        {
            while (!token.IsCancellationRequested)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(2), cancellationToken: token);

                var now = PlayerStatus.TimeProvider.Now;
                float deltaTime = (float)(now - _lastMpRegenTime);
                _lastMpRegenTime = now;

                if (CanRegenerate() &&
                    regenMP &&
                    enemyStatus.status.mp < enemyStatus.MaxMp)
                {
                    float regenRatePerSecond =
                        EnemyRegenSpeedMultiplier /
                        Mathf.Max(0.01f, mpRegenTime);

                    _mpRegenAccumulator += regenRatePerSecond * deltaTime;

                    int points = Mathf.FloorToInt(_mpRegenAccumulator);

                    if (points > 0)
                    {
                        _mpRegenAccumulator -= points;
                        enemyStatus.status.mp = Mathf.Min(enemyStatus.MaxMp,
                            enemyStatus.status.mp + points);
                        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
                        SyncHealthState();
                    }
                }
            }
        }
        catch (OperationCanceledException) {}
    }

    /// <summary>
    /// Blocks regen when dead or at zero HP, within 10 seconds of damage taken or MP spent, and on
    /// any spawned instance that is not the server. Unspawned instances regen only with no network
    /// manager or as server.
    /// </summary>
    private bool CanRegenerate()
    {
        if (enemyStatus == null ||
            ctrlAnimState == ControlAnimationState.Death ||
            enemyStatus.status.hp <= 0)
        {
            return false;
        }

        if (PlayerStatus.TimeProvider.Now - _lastCombatResourceUseTime < CombatRegenLockDurationSeconds)
            return false;

        if (_enemyIdentity != null && _enemyIdentity.isSpawned)
            return _enemyIdentity.isServer;

        return NetworkManager.main == null || NetworkManager.main.isServer;
    }

    /// <summary>
    /// Called on damage taken and MP spent; restarts the 10-second regen lock.
    /// </summary>
    public void RegisterCombatResourceUse()
    {
        _lastCombatResourceUseTime = PlayerStatus.TimeProvider.Now;
    }

    /// <summary>
    /// Any hit or miss lifts the spawn aggro delay and starts the 5-second leash grace. At or past
    /// its leash, returnPhase becomes distance plus default: hit 40 units out with default 30, the
    /// leash grows to 70. During a hard-leash return the target is dropped instead.
    /// </summary>
    private void ResumeChaseAfterCombatContact()
    {
        if (_hardLeashReturning)
        {
            LockTarget(null);
            return;
        }

        _aggroAllowedAt = Time.timeAsDouble;
        _lastCombatContactAt = _aggroAllowedAt;

        float distanceFromSpawn = GetDistance(spawnPoint, transform.position);
        if (distanceFromSpawn >= returnPhase)
            returnPhase = distanceFromSpawn + defaultReturnPhase;

        enableRegen = false;
        _returningToSpawn = false;

        if (chaseTarget)
            return;

        chaseTarget = true;
        if (ctrlAnimState == ControlAnimationState.Idle ||
            ctrlAnimState == ControlAnimationState.Move)
        {
            ctrlAnimState = ControlAnimationState.WaitAttack;
        }
    }

    /// <summary>
    /// Обработка атаки монстра всеми типами:
    /// 1. Регулирует скорость атаки
    /// 2. Проверяет цель и дистанцию до нее
    /// 3. Использует вспомогательный навык или запускает атаку
    /// </summary>
    private void WaitAttack()
    {
        // An invalid target, one with no PlayerStatus or one at zero HP ends combat and sends the
        // enemy home.
        if (target == null || !target.IsValid)
        {
            ClearAggroAndReturnToSpawn();
            return;
        }

        var playerStatus = target.PlayerStatus;
        if (playerStatus == null)
        {
            ClearAggroAndReturnToSpawn();
            return;
        }

        if (playerStatus.statusCal.hp <= 0)
        {
            ClearAggroAndReturnToSpawn();
            return;
        }

        // Out of range the enemy goes back to chasing, and the countdown pauses until it is close
        // again.
        if (!IsCurrentTargetInAttackRange())
        {
            ctrlAnimState = ControlAnimationState.Move;
            moveSpeed = enemyStatus.status.movespd;
            return;
        }

        // Attack speed scales the countdown: atkSpd 2 empties DelayAttack twice as fast as atkSpd
        // 1.
        var attackTimerDecrease = SimulationDeltaTime * enemyStatus.status.atkSpd;
        DelayAttack -= attackTimerDecrease;

        if (DelayAttack > 0)
            return;

        // A support skill marked to replace the basic attack uses up this attack slot and refills
        // the delay.
        if (TryUseSupportSkillInsteadOfAttack())
            return;

        // The critical is rolled before the skills cast alongside the attack, because those use a
        // separate chance on critical hits.
        checkCritical =
            LineageDamageFormula.RollCritical(
                enemyStatus.status.criticalRate,
                Game.Slot.Enum.WeaponType.Null);

        TryUseSupportSkillAlongsideAttack(checkCritical);

        // If the animation manager cannot capture a target, the state stays WaitAttack with the
        // delay at or below zero, so the next tick tries again.
        if (!animationManager.TryCaptureCurrentAttackTarget())
            return;

        animationManager.checkAttack = false;
        ctrlAnimState = ControlAnimationState.Attack;
    }

    /// <summary>
    /// Uses flat distance, so height differences do not put a target out of range.
    /// </summary>
    public bool IsCurrentTargetInAttackRange()
    {
        return target != null &&
               target.IsValid &&
               enemyStatus != null &&
               GetDistance(target.TargetPosition, transform.position) <= enemyStatus.status.atkRange;
    }

    private bool IsCurrentTargetAlive()
    {
        PlayerStatus playerStatus = target?.PlayerStatus;
        return playerStatus != null &&
               playerStatus.statusCal != null &&
               playerStatus.statusCal.hp > 0;
    }

    /// <summary>
    /// Walks the entries in list order and casts the first replacing skill that is eligible and
    /// passes its chance roll; a successful cast resets the attack cycle to WaitAttack. False means
    /// nothing was cast and the basic attack should follow.
    /// </summary>
    private bool TryUseSupportSkillInsteadOfAttack()
    {
        if (_enemySupportSkillCaster == null)
            return false;
        if (!_enemySupportSkillCaster.CanCastSupportSkills || !HasSupportSkills)
            return false;

        float currentTime = Time.time;
        if (!_enemySupportSkillCaster.IsGlobalSupportCooldownReady(currentTime))
        {
            _enemySupportSkillCaster.LogCastSkip("global cooldown is active");
            return false;
        }

        for (int i = 0; i < _supportSkills.Count; i++)
        {
            EnemySupportSkillEntry entry = _supportSkills[i];

            if (!CanAttemptAttackSupportSkill(entry, currentTime, true, false, out _, out _, out _,
                    out float chanceToApply))
            {
                continue;
            }

            if (chanceToApply < 1f)
            {
                // Random.value lies in [0, 1], so a chance of 0.3 fails on any roll above 0.3.
                float roll = UnityEngine.Random.value;
                if (roll > chanceToApply)
                {
                    _enemySupportSkillCaster.LogCastSkip(
                        $"chance roll failed for {entry.SkillDefinitionId}: roll={roll:0.###} chance={chanceToApply:0.###}");
                    continue;
                }
            }

            if (_enemySupportSkillCaster.TryUseSupportSkill(entry))
            {
                DelayAttack = StartDelayAttack;
                animationManager.checkAttack = false;
                ctrlAnimState = ControlAnimationState.WaitAttack;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same scan over entries that do not replace the attack, using the critical-hit chance when
    /// this attack is critical. At most one such skill is cast per attack, and the basic attack
    /// goes ahead either way.
    /// </summary>
    private void TryUseSupportSkillAlongsideAttack(bool isCriticalHit)
    {
        if (_enemySupportSkillCaster == null)
            return;
        if (!_enemySupportSkillCaster.CanCastSupportSkills || !HasSupportSkills)
            return;

        float currentTime = Time.time;
        if (!_enemySupportSkillCaster.IsGlobalSupportCooldownReady(currentTime))
        {
            _enemySupportSkillCaster.LogCastSkip("global cooldown is active");
            return;
        }

        for (int i = 0; i < _supportSkills.Count; i++)
        {
            EnemySupportSkillEntry entry = _supportSkills[i];

            if (!CanAttemptAttackSupportSkill(entry, currentTime, false, isCriticalHit, out _, out _,
                    out _, out float chanceToApply))
            {
                continue;
            }

            if (chanceToApply < 1f)
            {
                float roll = UnityEngine.Random.value;
                if (roll > chanceToApply)
                {
                    _enemySupportSkillCaster.LogCastSkip(
                        $"chance roll failed for {entry.SkillDefinitionId}: roll={roll:0.###} chance={chanceToApply:0.###}");
                    continue;
                }
            }

            if (_enemySupportSkillCaster.TryUseSupportSkill(entry))
                return;
        }
    }

    /// <summary>
    /// Checks in order: entry present and enabled, matching replace mode, has a definition, off
    /// cooldown, resolves to a skill and to a target, and a positive chance. Every failure except a
    /// replace-mode mismatch logs its reason.
    /// </summary>
    private bool CanAttemptAttackSupportSkill(
        EnemySupportSkillEntry entry,
        float currentTime,
        bool replaceBasicAttack,
        bool isCriticalHit,
        out ActiveSkillSupport skill,
        out PlayerStatus playerStatus,
        out StatusEffectTargetType targetType,
        out float chanceToApply)
    {
        skill = null;
        playerStatus = null;
        targetType = StatusEffectTargetType.Self;
        chanceToApply = 0f;

        if (entry == null)
        {
            _enemySupportSkillCaster?.LogCastSkip("support skill entry is null");
            return false;
        }

        if (!entry.Enabled)
        {
            _enemySupportSkillCaster?.LogCastSkip($"entry {entry.SkillDefinitionId} is disabled");
            return false;
        }

        if (entry.ReplaceBasicAttack != replaceBasicAttack)
            return false;

        if (!entry.HasSkillDefinition)
        {
            _enemySupportSkillCaster?.LogCastSkip("entry has no skill definition id");
            return false;
        }
        if (!entry.IsReady(currentTime))
        {
            _enemySupportSkillCaster?.LogCastSkip($"entry {entry.SkillDefinitionId} is on cooldown");
            return false;
        }

        if (!TryGetSupportSkill(entry, out skill, out _))
        {
            _enemySupportSkillCaster?.LogCastSkip(
                $"failed to resolve skill definition {entry.SkillDefinitionId}");
            return false;
        }

        if (!TryResolveSupportSkillTarget(entry, out _, out playerStatus, out targetType))
        {
            _enemySupportSkillCaster?.LogCastSkip(
                $"failed to resolve support skill target {entry.SkillDefinitionId}");
            return false;
        }

        chanceToApply =
            ResolveAttackSupportSkillChance(entry, skill, isCriticalHit, playerStatus, targetType);

        if (chanceToApply <= 0f)
        {
            _enemySupportSkillCaster?.LogCastSkip(
                $"skill {skill.skillName} has zero cast chance in current context");
        }

        return chanceToApply > 0f;
    }

    /// <summary>
    /// Casts on self use the entry's chance as it is; against a player the chance is scaled by the
    /// debuff land modifier and clamped to [0, 1].
    /// </summary>
    private float ResolveAttackSupportSkillChance(
        EnemySupportSkillEntry entry,
        ActiveSkillSupport skill,
        bool isCriticalHit,
        PlayerStatus playerStatus,
        StatusEffectTargetType targetType)
    {
        if (entry == null)
            return 0f;

        float baseChance = isCriticalHit
            ? entry.ChanceToApplyOnCriticalHit
            : entry.ChanceToUse;

        if (targetType != StatusEffectTargetType.Enemy || playerStatus == null)
            return baseChance;

        float debuffLandModifier = CalculateEnemyDebuffLandModifier(playerStatus);

        return Mathf.Clamp01(baseChance * debuffLandModifier);
    }

    /// <summary>
    /// Enemy level 12 against player level 10 gives 1 + 2 * 0.12 = 1.24. MEN 30 over a reference of
    /// 25 adds 10 because MEN counts double, wit 5 above base adds 5, and CON 45 over 43 adds 2,
    /// for 17 * 0.012 = 0.204 resistance. The result is 1.24 * 0.796 ≈ 0.987, inside the 0.15..2
    /// clamp.
    /// </summary>
    private float CalculateEnemyDebuffLandModifier(PlayerStatus playerStatus)
    {
        if (playerStatus == null)
            return 1f;

        int enemyLevel = enemyStatus != null
            ? Mathf.Max(1, enemyStatus.LevelEnemy)
            : 1;

        int playerLevel = Mathf.Max(
            1,
            playerStatus.status.lv);

        float levelModifier =
            1f + (enemyLevel - playerLevel) * DebuffLevelChancePerLevel;

        CharacterStats stats =
            playerStatus.characterStatsCal ??
            playerStatus.characterBaseStats;

        CharacterStatInfluence influence =
            playerStatus.characterStatInfluence;

        // The reference values fall back to 25 and 43 when the player has no influence data.
        int referenceMen =
            influence != null
                ? influence.referenceMen
                : 25;

        int referenceCon =
            influence != null
                ? influence.referenceCon
                : 43;

        // Only wit gained above the base stats counts. Without base stats the calculated wit is
        // its own baseline and adds 0.
        int baseWit =
            playerStatus.characterBaseStats != null
                ? playerStatus.characterBaseStats.wit
                : stats != null
                    ? stats.wit
                    : 0;

        int resistanceScore = 0;

        if (stats != null)
        {
            resistanceScore +=
                Mathf.Max(
                    0,
                    stats.men - referenceMen) *
                2;

            resistanceScore +=
                Mathf.Max(
                    0,
                    stats.wit - baseWit);

            resistanceScore +=
                Mathf.Max(
                    0,
                    stats.con - referenceCon);
        }

        // Resistance saturates at 1 from about 84 points, which brings the modifier to its 0.15
        // floor.
        float statResistance =
            Mathf.Clamp01(
                resistanceScore *
                DebuffStatResistancePerPoint);

        float modifier =
            levelModifier * (1f - statResistance);

        return Mathf.Clamp(
            modifier,
            MinDebuffLandModifier,
            MaxDebuffLandModifier);
    }

    /// <summary>
    /// Returns true on a hit. A dead or dying enemy refuses, and during a hard-leash return the
    /// target is dropped and the hit refused. canMiss false skips the accuracy roll.
    /// </summary>
    public bool GetDamage(PlayerStatus playerStatus,
        float targetAttack,
        float targetAccuracy,
        float flinchRate,
        GameObject atkEffect,
        SFXPlayerDamage atksfx,
        bool canMiss = true)
    {
        if (enemyStatus == null || _deathHandled || ctrlAnimState == ControlAnimationState.Death ||
            enemyStatus.status.hp <= 0)
            return false;

        if (_hardLeashReturning)
        {
            LockTarget(null);
            return false;
        }

        // On the server or offline the attacker is registered before the hit roll, so misses also
        // count for recent-attacker checks and drop ownership.
        if (playerStatus != null && (NetworkManager.main == null || NetworkManager.main.isServer))
            RegisterAttacker(playerStatus);

        LineageDamageFormula.CalculateHitChance01(
            targetAccuracy,
            enemyStatus.status.evasion);

        typeTakeAttack = UnityEngine.Random.Range(0, animationManager.takeAttack.Count);

        // RollHit compares the attacker's accuracy with this enemy's evasion.
        if (canMiss && !LineageDamageFormula.RollHit(targetAccuracy, enemyStatus.status.evasion))
        {
            HandleMiss(playerStatus);
            return false;
        }

        HandleHit(playerStatus, targetAttack, atkEffect, atksfx, flinchRate);
        return true;
    }

    /// <summary>
    /// A miss still counts as combat contact: it shows "Miss", restarts the chase and moves Idle or
    /// Move into WaitAttack. The log message is skipped on a dedicated server.
    /// </summary>
    private void HandleMiss(PlayerStatus playerStatus)
    {
        AudioGameManager.Instance.PlayMissSound();
        if (!IsDedicatedServerRuntime())
            GLog.I?.AddPersonalMessages(playerStatus?.HeroIdentity, GLogMessageType.Damage,
                LocalizationManager.TranslateKey(LockitKey.log_mess_took_miss), Color.white);
        InitTextDamage(Color.white, "Miss");
        ResumeChaseAfterCombatContact();

        if (ctrlAnimState == ControlAnimationState.Idle ||
            ctrlAnimState == ControlAnimationState.Move)
            ctrlAnimState = ControlAnimationState.WaitAttack;
    }

    /// <summary>
    /// Damage is the formula's raw value times 0.9 to 1.1, floored, with a minimum of 1: raw 50
    /// with a 1.07 roll gives 53.
    /// </summary>
    private void HandleHit(
        PlayerStatus playerStatus,
        float targetAttack,
        GameObject atkEffect,
        SFXPlayerDamage atksfx,
        float flinchRate)
    {
        int enemyDefense = Mathf.Max(1, enemyStatus.status.def);
        // The weapon is looked up only when the player's equipment attack is above zero.
        Item equippedWeapon = playerStatus != null && playerStatus.statusEquip.atk > 0
            ? ResolveEquippedWeapon(playerStatus)
            : null;
        LineageDamageFormula.GetAutoAttackConstant(equippedWeapon);

        float rawDamage = LineageDamageFormula.CalculateAutoAttackDamage(
            targetAttack,
            enemyDefense,
            damageMultiplier: 1f,
            weapon: equippedWeapon);

        float randomMultiplier = UnityEngine.Random.Range(
            PlayerDamageRandomMin,
            PlayerDamageRandomMax);

        int finalDamage = Mathf.FloorToInt(rawDamage * randomMultiplier);
        if (finalDamage <= 0)
            finalDamage = 1;

        if (Game.GameManager.I != null && Game.GameManager.I.IsEquipmentWeapon)
            AudioGameManager.Instance.PlaySoundDamage(atksfx);
        else
            AudioGameManager.Instance.PlayDamageHandsSound();

        SpawnHitEffect(atkEffect);

        if (!IsDedicatedServerRuntime())
            GLog.I?.AddPersonalMessages(playerStatus?.HeroIdentity, GLogMessageType.Damage,
                LocalizationManager.TranslateKey(LockitKey.log_mess_get_damage),
                new List<object>
                {
                    finalDamage,
                    enemyStatus.enemyName
                },
                Color.green);

        InitTextDamage(Color.green, finalDamage.ToString());

        // Contribution counts only HP actually removed: a 53 hit on 20 HP records 20, while HP
        // drops to −33 until HandleDeath sets it to 0.
        int appliedDamage = Mathf.Min(finalDamage, enemyStatus.status.hp);
        enemyStatus.status.hp -= finalDamage;
        RecordDamageContribution(_lastAttackerIdentity, appliedDamage);

        RegisterCombatResourceUse();
        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
        SyncHealthState();
        GetDamageColorReset();

        // Death is handled before the chase resumes, so a killing blow does not turn aggro back
        // on.
        if (enemyStatus.status.hp <= 0)
        {
            HandleDeath();
            return;
        }

        ResumeChaseAfterCombatContact();

        // Each hit takes flinchRate off FlinchValue. At zero or below the enemy plays TakeAtk and
        // the meter refills, unless it is mid-Attack, in which case the drained meter carries over
        // and the next hit flinches it.
        FlinchValue -= flinchRate;
        if (FlinchValue <= 0f)
        {
            if (ctrlAnimState != ControlAnimationState.Attack)
            {
                ctrlAnimState = ControlAnimationState.TakeAtk;
                FlinchValue = StartFlinchValue;
            }
        }
        else
        {
            if (ctrlAnimState != ControlAnimationState.Attack)
                ctrlAnimState = ControlAnimationState.WaitAttack;
        }
    }

    /// <summary>
    /// Reads the weapon id from HeroWeaponSync; a missing component or id 0 means no weapon.
    /// </summary>
    private static Item ResolveEquippedWeapon(PlayerStatus playerStatus)
    {
        if (playerStatus == null || ItemData.instance == null)
            return null;

        HeroWeaponSync weaponSync = playerStatus.GetComponent<HeroWeaponSync>();
        return weaponSync != null && weaponSync.WeaponItemId != 0
            ? ItemData.instance.Get_Item(weaponSync.WeaponItemId)
            : null;
    }

    /// <summary>
    /// Damage from periodic effects: at least 1, cannot miss, and HP is floored at 0. With no
    /// source player it still damages but does not restart the chase.
    /// </summary>
    public void ApplyPeriodicDamage(int damage, PlayerStatus playerStatus = null)
    {
        if (enemyStatus == null || ctrlAnimState == ControlAnimationState.Death)
            return;
        if (_hardLeashReturning)
            return;

        damage = Mathf.Max(1, damage);

        if (playerStatus != null && (NetworkManager.main == null || NetworkManager.main.isServer))
            RegisterAttacker(playerStatus);

        InitTextDamage(Color.green, damage.ToString());

        int appliedDamage = Mathf.Min(damage, enemyStatus.status.hp);
        enemyStatus.status.hp = Mathf.Max(0, enemyStatus.status.hp - damage);
        RecordDamageContribution(_lastAttackerIdentity, appliedDamage);

        RegisterCombatResourceUse();
        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
        SyncHealthState();
        GetDamageColorReset();

        if (enemyStatus.status.hp <= 0)
        {
            HandleDeath();
            return;
        }

        if (playerStatus != null)
            ResumeChaseAfterCombatContact();
    }

    /// <summary>
    /// At least 1 point, capped at MaxHp.
    /// </summary>
    public void ApplyPeriodicHeal(int amount)
    {
        if (enemyStatus == null || ctrlAnimState == ControlAnimationState.Death)
            return;

        amount = Mathf.Max(1, amount);

        enemyStatus.status.hp = Mathf.Min(
            enemyStatus.MaxHp,
            enemyStatus.status.hp + amount);

        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
        SyncHealthState();
    }

    /// <summary>
    /// Costs of zero or less are always affordable.
    /// </summary>
    public bool CanSpendMpForSkill(int amount)
    {
        if (enemyStatus == null)
            return false;

        return amount <= 0 || enemyStatus.status.mp >= amount;
    }

    /// <summary>
    /// Spending MP counts as combat resource use and blocks regen for 10 seconds.
    /// </summary>
    public bool TrySpendMpForSkill(int amount)
    {
        if (enemyStatus == null)
            return false;

        if (amount <= 0)
            return true;

        if (enemyStatus.status.mp < amount)
            return false;

        enemyStatus.status.mp -= amount;
        RegisterCombatResourceUse();
        Game.GameManager.I?.E?.OnDamageEnemy(enemyStatus);
        SyncHealthState();
        return true;
    }

    /// <summary>
    /// Sends only HP to the network identity, also after MP changes.
    /// </summary>
    private void SyncHealthState()
    {
        if (_enemyIdentity != null)
            _enemyIdentity.SyncHealth(enemyStatus.status.hp);
    }

    /// <summary>
    /// Runs once. The killer is read from target before the lock is cleared. TryGrantKillReward
    /// reads the damage contributions, so it has to run before ClearDamageContributions.
    /// Destruction is scheduled here only when no fade is configured.
    /// </summary>
    private void HandleDeath()
    {
        if (_deathHandled)
            return;

        _deathHandled = true;

        enemyStatus.status.hp = 0;
        ctrlAnimState = ControlAnimationState.Death;
        DisableCollidersForDeath();
        Player.Controller.HeroController.HeroController killerController = target?.HeroController;
        LockTarget(null);
        chaseTarget = false;
        _returningToSpawn = false;
        StopRegen();
        SyncHealthState();
        TryProcessServerDrop();
        ReportBossDefeat();
        TryGrantKillReward();
        ClearDamageContributions();
        if (killerController != null)
            killerController.ResetState(clearTarget: true);

        AddKillCountQuest();

        NotifySpawnOwnerReleased();
        NotifyDeathPresentation();
        Game.GameManager.I?.E?.OnKillEnemy(enemyStatus);

        if (!deadTransperent)
            ScheduleDestroy(deadTimer);
    }

    public void NotifyDeathPresentation()
    {
        if (_deathPresentationNotified)
            return;

        _deathPresentationNotified = true;
        OnDeath?.Invoke(this);
    }

    /// <summary>
    /// Server or offline only. With recorded contributions and a party reward service, rewards are
    /// shared by contribution; otherwise the last attacker within 30 seconds gets the full reward.
    /// Any exception from granting is caught, so the rest of HandleDeath still runs.
    /// </summary>
    private void TryGrantKillReward()
    {
        if (NetworkManager.main != null && !NetworkManager.main.isServer)
            return;

        if (_damageContributionByAttacker.Count > 0 &&
            PartyRewardService.Current != null)
        {
            TryGrantSharedKillRewards();
            return;
        }

        if (!TryGetRecentAttackerIdentityForReward(
                30f,
                out HeroIdentity attackerIdentity))
        {
            return;
        }

        try
        {
            attackerIdentity.GrantKillReward(enemyStatus, 1f);
        }
        catch (Exception)
        {
        }
    }

    private void ReportBossDefeat()
    {
        // Raid boss kill reports are no longer combat feed entries.
    }

    /// <summary>
    /// Hands the whole contribution map and unscaled time to the party reward service, which
    /// decides the split.
    /// </summary>
    private bool TryGrantSharedKillRewards()
    {
        if (_damageContributionByAttacker.Count == 0)
            return false;

        return PartyRewardService.Current != null &&
               PartyRewardService.Current.TryGrantMobKillRewards(
                   enemyStatus,
                   _enemyIdentity,
                   _damageContributionByAttacker,
                   Time.unscaledTime);
    }

    /// <summary>
    /// Server or offline only, and once. The owner is the last attacker, else the current target.
    /// With neither there is no drop, and _dropProcessed stays false.
    /// </summary>
    private void TryProcessServerDrop()
    {
        if (_dropProcessed)
            return;

        if (NetworkManager.main != null && !NetworkManager.main.isServer)
            return;

        if (_dropItem == null || enemyStatus == null)
            return;

        PlayerStatus dropOwner = GetDropOwner();
        if (dropOwner == null)
            return;

        _dropProcessed = true;
        _dropItem.UseDropItem(enemyStatus, dropOwner);
    }

    private PlayerStatus GetDropOwner()
    {
        if (_lastAttacker != null)
            return _lastAttacker;

        return target?.PlayerStatus;
    }

    /// <summary>
    /// Skipped on a dedicated server. The effect is parented to the enemy so it moves with it.
    /// </summary>
    private void SpawnHitEffect(GameObject atkEffect)
    {
        if (atkEffect == null)
            return;

        if (IsDedicatedServerRuntime())
            return;

        var objEffect =
            UnityProxy.Instantiate(atkEffect,
                transform.position,
                atkEffect.transform.rotation);

        objEffect.transform.parent = transform;
    }

    private void ResetState()
    {
        LockTarget(null);
        chaseTarget = false;
        _returningToSpawn = false;
        _hardLeashReturning = false;
        ClearLastAttacker();
        ClearDamageContributions();
        _lastCombatContactAt = double.NegativeInfinity;
        destinationPosition = transform.position;
        ctrlAnimState = ControlAnimationState.Idle;
        ApplyServerSimulationActiveState();
    }

    //-------------Установка прозрачности при смерти-----------------------//
    public void DeadTransparentSetup(bool scheduleDespawn = true)
    {
        // Starts the fade only once. With scheduleDespawn true, the despawn delay equals the fade
        // time left from GetFadeDuration; BeginDeathFadePresentationAsync passes false and leaves
        // despawn to whatever scheduled it.
        if (startFade)
            return;

        SetupTransparentMaterials();
        startFade = true;
        deadTransperent = false;
        if (scheduleDespawn)
            ScheduleDestroy(GetFadeDuration());
    }

    /// <summary>
    /// Client side only, and only when a fade is configured and not yet started. It waits delay
    /// seconds, cancelled if the object is destroyed, and then starts the fade if the enemy is
    /// still dead.
    /// </summary>
    public void BeginDeathFadePresentation(float delay)
    {
        if (_deathFadePresentationScheduled || startFade || !deadTransperent)
            return;

        if (IsDedicatedServerRuntime())
            return;

        _deathFadePresentationScheduled = true;
        BeginDeathFadePresentationAsync(
                Mathf.Max(0f, delay),
                this.GetCancellationTokenOnDestroy())
            .Forget();
    }

    private async UniTaskVoid BeginDeathFadePresentationAsync(
        float delay,
        CancellationToken cancellationToken)
    {
        try
        {
            if (delay > 0f)
            {
                await UniTask.Delay(
                    TimeSpan.FromSeconds(delay),
                    cancellationToken: cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (ctrlAnimState == ControlAnimationState.Death)
            DeadTransparentSetup(false);
    }

    /// <summary>
    /// Replica counterpart of the Death branch of EnemyAnimationState; it does nothing until the
    /// fade has been set up.
    /// </summary>
    private void UpdateDeathFadePresentation()
    {
        if (ctrlAnimState != ControlAnimationState.Death || !startFade)
            return;

        DeadTransparentAlpha(speedFade);
    }

    /// <summary>
    /// Each material becomes a new instance of deadMaterialTransparent that carries over the colour
    /// and every texture slot both materials share, with _Fade at 1 when present.
    /// Renderer.materials returns a copied array, so it is assigned back after the swap.
    /// </summary>
    private void SetupTransparentMaterials()
    {
        foreach (SkinnedMeshRenderer characterMesh in GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            if (characterMesh == null || deadMaterialTransparent == null)
                continue;

            Material[] materials = characterMesh.materials;

            for (int i = 0; i < materials.Length; i++)
            {
                Material sourceMaterial = materials[i];
                if (sourceMaterial == null)
                    continue;

                Material fadeMaterial = new Material(deadMaterialTransparent);
                fadeMaterial.color = sourceMaterial.color;
                CopySharedTextureProperties(sourceMaterial, fadeMaterial);
                if (fadeMaterial.HasProperty("_Fade"))
                    fadeMaterial.SetFloat("_Fade", 1f);

                materials[i] = fadeMaterial;
            }

            characterMesh.materials = materials;
        }
    }

    /// <summary>
    /// Copies texture, offset and scale for each texture property of the source that the
    /// destination also has; others are left at the destination's defaults.
    /// </summary>
    private static void CopySharedTextureProperties(Material source, Material destination)
    {
        if (source == null || destination == null)
            return;

        string[] texturePropertyNames = source.GetTexturePropertyNames();

        for (int i = 0; i < texturePropertyNames.Length; i++)
        {
            string propertyName = texturePropertyNames[i];
            if (!destination.HasProperty(propertyName))
                continue;

            destination.SetTexture(propertyName, source.GetTexture(propertyName));
            destination.SetTextureOffset(propertyName, source.GetTextureOffset(propertyName));
            destination.SetTextureScale(propertyName, source.GetTextureScale(propertyName));
        }
    }

    /// <summary>
    /// Fade time left: fadeValue 1 with speedFade 0.5 gives 2 seconds. A speed of zero or less uses
    /// deadTimer, and both are floored at 0.01.
    /// </summary>
    private float GetFadeDuration()
    {
        if (speedFade <= 0f)
            return Mathf.Max(deadTimer, 0.01f);

        return Mathf.Max(fadeValue / speedFade, 0.01f);
    }

    /// <summary>
    /// Only the first call counts. A spawned server instance despawns over the network; otherwise
    /// the object is destroyed after the delay, floored at 0.01 seconds.
    /// </summary>
    private void ScheduleDestroy(float delay)
    {
        if (_destroyScheduled)
            return;

        _destroyScheduled = true;

        float resolvedDelay = Mathf.Max(delay, 0.01f);

        if (TryScheduleNetworkDespawn(resolvedDelay))
            return;

        UnityProxy.Destroy(gameObject, resolvedDelay);
    }

    /// <summary>
    /// Fetches the identity itself, since this can run before Start has cached it.
    /// </summary>
    private bool TryScheduleNetworkDespawn(float delay)
    {
        if (_enemyIdentity == null)
            _enemyIdentity = GetComponent<EnemyIdentity>();

        if (_enemyIdentity == null || !_enemyIdentity.isServer || !_enemyIdentity.isSpawned)
            return false;

        DespawnAfterDelayAsync(delay, this.GetCancellationTokenOnDestroy()).Forget();
        return true;
    }

    /// <summary>
    /// Server state is checked again after the wait because it may have changed, and the object is
    /// destroyed directly as a fallback.
    /// </summary>
    private async UniTaskVoid DespawnAfterDelayAsync(float delay, CancellationToken cancellationToken)
    {
        try
        {
            await UniTask.Delay(TimeSpan.FromSeconds(delay), cancellationToken: cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (_enemyIdentity != null && _enemyIdentity.isServer && _enemyIdentity.isSpawned)
        {
            _enemyIdentity.Despawn();
            return;
        }

        if (gameObject != null)
            UnityProxy.Destroy(gameObject);
    }

    /// <summary>
    /// fadeValue falls by speed per second down to 0 and is written into _Fade when present,
    /// otherwise into the colour alpha. Skinned meshes are found by component search and other
    /// renderers through modelMesh; skinned renderers listed in modelMesh are skipped so none fades
    /// twice per tick.
    /// </summary>
    private void DeadTransparentAlpha(float speed)
    {
        fadeValue -= SimulationDeltaTime * speed;
        if (fadeValue < 0f)
            fadeValue = 0f;

        foreach (SkinnedMeshRenderer characterMesh in GetComponentsInChildren<SkinnedMeshRenderer>(true))
        {
            if (characterMesh == null)
                continue;

            Material[] materials = characterMesh.materials;
            foreach (Material material in materials)
            {
                if (material == null)
                    continue;

                if (material.HasProperty("_Fade"))
                {
                    material.SetFloat("_Fade", fadeValue);
                    continue;
                }

                Color color = material.color;
                color.a = fadeValue;
                material.color = color;
            }

            characterMesh.materials = materials;
        }

        foreach (GameObject m in modelMesh)
        {
            if (m == null)
                continue;

            Renderer modelRenderer = m.GetComponent<Renderer>();
            if (modelRenderer == null || modelRenderer is SkinnedMeshRenderer)
                continue;

            Material[] materials = modelRenderer.materials;
            foreach (Material material in materials)
            {
                if (material == null)
                    continue;

                if (material.HasProperty("_Fade"))
                {
                    material.SetFloat("_Fade", fadeValue);
                    continue;
                }

                Color color = material.color;
                color.a = fadeValue;
                material.color = color;
            }

            modelRenderer.materials = materials;
        }
    }

    /// <summary>
    /// A patroller that bumps a "Collider"-tagged object gives up its point and waits; chasers
    /// ignore it. The old countdown is normally already below zero here, so the next tick picks a
    /// new point.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.gameObject.CompareTag("Collider") &&
            behavior == EnemyHelper.EnemyBehavior.MoveAround &&
            !chaseTarget &&
            target == null)
        {
            ctrlAnimState = ControlAnimationState.Idle;
            moveBehavior = MoveAroundBehavior.Waiting;
        }
    }



    /// <summary>
    /// Clears each entry's runtime state and clamps the skill its definition resolves to; entries
    /// that do not resolve are left as they are.
    /// </summary>
    private void NormalizeSupportSkillEntries()
    {
        if (_supportSkills == null)
            return;

        for (int i = 0; i < _supportSkills.Count; i++)
        {
            EnemySupportSkillEntry entry = _supportSkills[i];
            if (entry == null)
                continue;

            entry.ResetRuntimeState();

            if (!TryGetSupportSkill(entry, out ActiveSkillSupport skill, out _))
                continue;

            NormalizeEnemySupportSkill(skill);
        }
    }

    /// <summary>
    /// A mask of None becomes Self. Status effects get a tick of at least 0.01, at least one stack
    /// and no negative duration. Instant heals get zero duration and one stack. Utilities are
    /// forced to Self with one stack.
    /// </summary>
    private static void NormalizeEnemySupportSkill(ActiveSkillSupport skill)
    {
        if (skill == null)
            return;

        if (skill.effectTargetMask == StatusEffectTargetMask.None)
            skill.effectTargetMask = StatusEffectTargetMask.Self;

        switch (skill.supportActionType)
        {
            case Game.Skill.Enum.SupportActionType.StatusEffect:
                skill.tickInterval = Mathf.Max(0.01f, skill.tickInterval);
                skill.maxStacks = Mathf.Max(1, skill.maxStacks);
                skill.duration = Mathf.Max(0f, skill.duration);
                break;

            case Game.Skill.Enum.SupportActionType.InstantHeal:
                skill.duration = 0f;
                skill.maxStacks = 1;
                break;

            case Game.Skill.Enum.SupportActionType.Utility:
                skill.effectTargetMask = StatusEffectTargetMask.Self;
                skill.maxStacks = 1;
                break;
        }
    }

    /// <summary>
    /// Only the latest attacker is kept; damage per attacker is tracked separately in
    /// _damageContributionByAttacker.
    /// </summary>
    private void RegisterAttacker(PlayerStatus playerStatus)
    {
        if (playerStatus == null)
            return;

        _lastAttacker = playerStatus;
        _lastAttackerIdentity = playerStatus.GetComponent<HeroIdentity>();
        _lastAttackerTime = Time.time;

    }

    /// <summary>
    /// Negative infinity makes every recent-window check fail until the next attacker is
    /// registered.
    /// </summary>
    private void ClearLastAttacker()
    {
        _lastAttacker = null;
        _lastAttackerIdentity = null;
        _lastAttackerTime = float.NegativeInfinity;
    }

    /// <summary>
    /// Server or offline only. An attacker who hit within the last 30 seconds has the damage added;
    /// otherwise the entry starts over and records the attacker's party at that moment, 0 when
    /// there is no party service.
    /// </summary>
    private void RecordDamageContribution(HeroIdentity heroIdentity, int damage)
    {
        if (damage <= 0 || heroIdentity == null || heroIdentity.owner == null)
            return;

        if (NetworkManager.main != null && !NetworkManager.main.isServer)
            return;

        float now = Time.unscaledTime;
        PruneExpiredDamageContributions(now);

        PlayerID attackerId = heroIdentity.owner.Value;
        if (_damageContributionByAttacker.TryGetValue(attackerId, out MobDamageContribution contribution) &&
            PartyRewardMath.IsContributionRecent(
                contribution,
                now,
                30f))
        {
            contribution.Damage += damage;
            contribution.LastDamageAt = now;
            _damageContributionByAttacker[attackerId] = contribution;
            return;
        }

        _damageContributionByAttacker.Remove(attackerId);
        uint partyIdAtDamage = 0u;
        PartyService.Current?.TryGetMembership(
            attackerId,
            out partyIdAtDamage,
            out _);

        _damageContributionByAttacker[attackerId] = new MobDamageContribution
        {
            Damage = damage,
            FirstDamageAt = now,
            LastDamageAt = now,
            PartyIdAtFirstDamage = partyIdAtDamage
        };
    }

    private void ClearDamageContributions()
    {
        _damageContributionByAttacker.Clear();
        _expiredDamageContributorBuffer.Clear();
        _nextDamageContributionPruneAt = 0f;
    }

    /// <summary>
    /// Runs at most once per second of unscaled time; keys are collected first and removed
    /// afterwards.
    /// </summary>
    private void PruneExpiredDamageContributions(float now)
    {
        if (now < _nextDamageContributionPruneAt)
            return;

        _nextDamageContributionPruneAt = now + 1f;
        _expiredDamageContributorBuffer.Clear();

        foreach (KeyValuePair<PlayerID, MobDamageContribution> pair in _damageContributionByAttacker)
        {
            if (!PartyRewardMath.IsContributionRecent(
                    pair.Value,
                    now,
                    30f))
            {
                _expiredDamageContributorBuffer.Add(pair.Key);
            }
        }

        for (int i = 0; i < _expiredDamageContributorBuffer.Count; i++)
            _damageContributionByAttacker.Remove(_expiredDamageContributorBuffer[i]);
    }

    /// <summary>
    /// A window of zero or less turns off the age check; a dead attacker does not count.
    /// </summary>
    public bool TryGetRecentAttacker(
        float recentWindow,
        out HeroIdentity heroIdentity,
        out PlayerStatus playerStatus)
    {
        heroIdentity = null;
        playerStatus = null;

        if (_lastAttacker == null || _lastAttackerIdentity == null)
            return false;

        if (recentWindow > 0f && Time.time - _lastAttackerTime > recentWindow)
            return false;

        if (_lastAttacker.statusCal.hp <= 0)
            return false;

        heroIdentity = _lastAttackerIdentity;
        playerStatus = _lastAttacker;
        return true;
    }

    /// <summary>
    /// Unlike TryGetRecentAttacker it ignores whether the attacker is alive, so a player who died
    /// after the last hit can still get the reward or quest kill.
    /// </summary>
    private bool TryGetRecentAttackerIdentityForReward(
        float recentWindow,
        out HeroIdentity heroIdentity)
    {
        heroIdentity = null;

        if (_lastAttackerIdentity == null)
            return false;

        if (recentWindow > 0f && Time.time - _lastAttackerTime > recentWindow)
            return false;

        heroIdentity = _lastAttackerIdentity;
        return true;
    }

    public bool HasRecentAttacker(float recentWindow)
    {
        return TryGetRecentAttacker(recentWindow, out _, out _);
    }

    /// <summary>
    /// Returns false when there is no database, the id is unknown, or the definition has no skill.
    /// </summary>
    public bool TryGetSupportSkill(
        EnemySupportSkillEntry entry,
        out ActiveSkillSupport skill,
        out EnemySupportSkillDefinition definition)
    {
        skill = null;
        definition = null;

        if (entry == null || !entry.HasSkillDefinition || SupportSkillDatabase == null)
            return false;

        if (!SupportSkillDatabase.TryGetDefinition(entry.SkillDefinitionId, out definition))
            return false;

        skill = definition.Skill;
        return skill != null;
    }

    /// <summary>
    /// Prefers a player. With RequireRecentAttacker it tries the recent attacker within the entry's
    /// window and then the current target; without it, only the current target. If no player fits,
    /// skills that may target self fall back to Self.
    /// </summary>
    public bool TryResolveSupportSkillTarget(
        EnemySupportSkillEntry entry,
        out HeroIdentity heroIdentity,
        out PlayerStatus playerStatus,
        out StatusEffectTargetType targetType)
    {
        heroIdentity = null;
        playerStatus = null;
        targetType = StatusEffectTargetType.Self;

        if (entry == null || !entry.Enabled || !TryGetSupportSkill(entry, out ActiveSkillSupport skill, out _))
            return false;

        StatusEffectTargetMask targetMask = ResolveSupportTargetMask(skill);
        bool canTargetSelf = (targetMask & StatusEffectTargetMask.Self) != 0;
        bool canTargetEnemy = (targetMask & StatusEffectTargetMask.Enemy) != 0;

        if (canTargetEnemy)
        {
            if (entry.RequireRecentAttacker)
            {
                if (TryGetRecentAttacker(entry.RecentAttackerWindow, out heroIdentity, out playerStatus))
                {
                    targetType = StatusEffectTargetType.Enemy;
                    return true;
                }

                if (TryGetCurrentTargetPlayer(out heroIdentity, out playerStatus))
                {
                    targetType = StatusEffectTargetType.Enemy;
                    return true;
                }

                if (!canTargetSelf)
                    return false;
            }
            else
            {
                if (TryGetCurrentTargetPlayer(out heroIdentity, out playerStatus))
                {
                    targetType = StatusEffectTargetType.Enemy;
                    return true;
                }
            }
        }

        if (canTargetSelf)
        {
            targetType = StatusEffectTargetType.Self;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares by the effect id that SupportSkillEffectBuilder builds from the skill.
    /// </summary>
    public bool TargetAlreadyHasSameSupportEffect(EnemySupportSkillEntry entry, PlayerStatus playerStatus)
    {
        if (!TryGetSupportSkill(entry, out ActiveSkillSupport skill, out _) || playerStatus?.StatusEffectController == null)
            return false;

        string effectId = SupportSkillEffectBuilder.BuildEffectId(skill);
        return playerStatus.StatusEffectController.HasEffect(effectId);
    }

    public bool SelfAlreadyHasSameSupportEffect(EnemySupportSkillEntry entry)
    {
        if (!TryGetSupportSkill(entry, out ActiveSkillSupport skill, out _) || enemyStatus?.StatusEffectController == null)
            return false;

        string effectId = SupportSkillEffectBuilder.BuildEffectId(skill);
        return enemyStatus.StatusEffectController.HasEffect(effectId);
    }

    /// <summary>
    /// Takes the identity from the target, or from its PlayerStatus when the target has none; a
    /// dead player is refused.
    /// </summary>
    private bool TryGetCurrentTargetPlayer(out HeroIdentity heroIdentity, out PlayerStatus playerStatus)
    {
        heroIdentity = null;
        playerStatus = null;

        PlayerStatus currentTargetStatus = target?.PlayerStatus;
        if (currentTargetStatus == null)
            return false;

        HeroIdentity currentTargetIdentity = target.HeroIdentity ?? currentTargetStatus.HeroIdentity;
        if (currentTargetIdentity == null)
            return false;

        if (currentTargetStatus.statusCal.hp <= 0)
            return false;

        heroIdentity = currentTargetIdentity;
        playerStatus = currentTargetStatus;
        return true;
    }

    /// <summary>
    /// Returns None for a missing skill; Self stands in for an unset mask, matching
    /// NormalizeEnemySupportSkill.
    /// </summary>
    private static StatusEffectTargetMask ResolveSupportTargetMask(ActiveSkillSupport skill)
    {
        if (skill == null)
            return StatusEffectTargetMask.None;

        if (skill.effectTargetMask != StatusEffectTargetMask.None)
            return skill.effectTargetMask;

        return StatusEffectTargetMask.Self;
    }

    //-----------------Квест------------------------//
    private void AddKillCountQuest()
    {
        // On a server, credits the last attacker within 30 seconds through the quest service and
        // sends the result only to that player. Offline or on a client, the local quest manager
        // counts the kill.
        if (NetworkManager.main != null && NetworkManager.main.isServer)
        {
            if (!TryGetRecentAttackerIdentityForReward(
                    30f,
                    out HeroIdentity attackerIdentity))
            {
                return;
            }

            if (!attackerIdentity.owner.HasValue ||
                ServerQuestService.Current == null)
                return;

            if (ServerQuestService.Current.TryRegisterKill(
                attackerIdentity.owner.Value,
                enemyStatus.enemyID,
                out var questResult))
                ServerQuestService.Rpc.ReturnQuestCommandResultTargetRpc(attackerIdentity.owner.Value, questResult);
            return;
        }

        Game.GameManager.I?.QuestManager?.AddKillCountQuest(enemyStatus.enemyID);
    }

    /// <summary>
    /// True only for a server that is not also a client, where visual and log feedback is skipped.
    /// </summary>
    private static bool IsDedicatedServerRuntime()
    {
        return NetworkManager.main != null &&
               NetworkManager.main.isServer &&
               !NetworkManager.main.isClient;
    }


    /// <summary>
    /// Предыдущие значения состояний для эффектов дальности
    /// </summary>
    private float _movePhaseCurrent;
    private float _returnPhaseCurrent;

    /// <summary>
    /// Отображает сферы радиуса активности и радиуса возврата.
    /// </summary>
    private void OnDrawGizmos()
    {
        // A sphere is drawn only on calls where a radius differs from its previous value, so each
        // change shows briefly; a patrol radius change takes priority over a return radius change.
        if (movePhase > 0 && movePhase != _movePhaseCurrent)
        {
            // radius attack(green)
            Gizmos.color = new Color(0, 0.5f, 0, 0.3f);
            Gizmos.DrawSphere(transform.position, movePhase);
        }
        else if (returnPhase > 0 && returnPhase != _returnPhaseCurrent)
        {
            // radius move(red)
            Gizmos.color = new Color(0.5f, 0, 0, 0.3f);
            Gizmos.DrawSphere(transform.position, returnPhase);
        }

        _movePhaseCurrent = movePhase;
        _returnPhaseCurrent = returnPhase;
    }

    /// <summary>
    /// Flat distance, ignoring height; used for attack range and leash checks.
    /// </summary>
    private float GetDistance(Vector3 a, Vector3 b)
    {
        Vector3 flatA = new Vector3(a.x, 0, a.z);
        Vector3 flatB = new Vector3(b.x, 0, b.z);
        return Vector3.Distance(flatA, flatB);
    }

    /// <summary>
    /// Covers objects destroyed without dying: the spawner is still told once, and the regen loops
    /// are cancelled.
    /// </summary>
    private void OnDestroy()
    {
        ClearDamageContributions();
        NotifySpawnOwnerReleased();
        StopRegen();
    }

    /// <summary>
    /// The callback is cleared before it is called, so a nested call cannot fire it a second time.
    /// </summary>
    private void NotifySpawnOwnerReleased()
    {
        if (_spawnOwnerNotified)
            return;

        _spawnOwnerNotified = true;

        Action<EnemyController> callback = _spawnReleaseCallback;
        _spawnReleaseCallback = null;

        if (callback == null)
            return;

        callback(this);
    }
}
