using System;
using System.Collections.Generic;
using Game.Controller;
using Player.Controller.PlayerAnimation;
using PurrNet;
using Server;
using Sound;
using UnityEngine;

/// <summary>
/// Enemy counterpart of the hero's AnimationManager. EnemyController assigns one of the handlers
/// below as AnimationState whenever its ControlAnimationState changes, and the handler sets the
/// animator parameters once. On the simulating side (server or offline) this component also times
/// the swing: the hit on the hero captured at swing start lands at the attack's impact point, and
/// the controller returns to WaitAttack once the swing or the flinch has played out. Replicas only
/// mirror the animator and report the swing's impact to the hero-hit presentation.
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimationManagerEnemy : MonoBehaviour
{
    private static readonly int IS_RUNNING = Animator.StringToHash("IsRunning");
    private static readonly int IS_DEAD_BOOL = Animator.StringToHash("IsDead");
    private static readonly int ATTACK1_STATE = Animator.StringToHash("Attack1");
    private static readonly int ATTACK2_STATE = Animator.StringToHash("Attack2");
    private static readonly int CRITICAL_ATTACK_STATE = Animator.StringToHash("AttackCritical");
    private static readonly int TAKE_DAMAGE1_STATE = Animator.StringToHash("TakeDamage1");
    private static readonly int TAKE_DAMAGE2_STATE = Animator.StringToHash("TakeDamage2");
    private static readonly int DEATH_STATE = Animator.StringToHash("Death");

    /// <summary>
    /// Swing length used when an attack has neither a clip with a length nor an attackTimer.
    /// </summary>
    private const float DEFAULT_ATTACK_SECONDS = 0.5f;

    public Animator animator;
    public NetworkAnimator networkAnimator;
    public delegate void AnimationHandle();

    public List<AttackAnimation> normalAttack = new List<AttackAnimation>();
    /// <summary>
    /// An empty critical list falls back to the normal attacks, for timing, damage and effects.
    /// </summary>
    public List<AttackAnimation> criticalAttack = new List<AttackAnimation>();
    /// <summary>
    /// Flinch variants; EnemyController picks typeTakeAttack among them.
    /// </summary>
    public List<AnimationBase> takeAttack = new List<AnimationBase>();
    public AnimationBase death;

    /// <summary>
    /// Set once the current swing's hit has been resolved; EnemyController clears it before each
    /// new swing, so one swing never hits twice.
    /// </summary>
    [HideInInspector] public bool checkAttack;

    private AnimationHandle _animationState;
    private EnemyController _enemyController;
    private EnemyStatus _enemyStatus;
    private EnemyIdentity _enemyIdentity;
    private bool _localStateDriving = true;

    private Target _capturedTarget;
    private Target _attackTarget;
    private bool _isAttacking;
    private bool _attackIsCritical;
    private int _attackIndex;
    private int _attackPresentationId;
    private double _attackImpactAt;
    private double _attackEndsAt;
    private bool _isTakingAttack;
    private double _takeAttackEndsAt;
    private bool _deathFadeScheduled;
    private double _deathFadeAt;

    private int _replicaAttackStateHash;
    private float _replicaAttackNormalizedTime;
    private bool _replicaImpactReported;

    [Serializable]
    public class AttackAnimation
    {
        public AnimationClip animation;
        public float flichValue;
        public GameObject attackFX;
        public SFXDamageEnemy soundFX;

        /// <summary>
        /// Swing length in seconds when the clip has none.
        /// </summary>
        public float attackTimer = 0.5f;
        /// <summary>
        /// Point in the swing where the hit lands, as a fraction of its length.
        /// </summary>
        [Range(0.01f, 1f)]
        public float impactNormalizedTime = 1f;
        /// <summary>
        /// Damage multiplier, where 1 keeps the enemy's attack unchanged.
        /// </summary>
        public float multipleDamage = 1f;
    }

    public AnimationHandle AnimationState
    {
        get => _animationState;
        set
        {
            _animationState = value;
            _animationState?.Invoke();
        }
    }

    private void Awake()
    {
        CacheComponents();
    }

    private void CacheComponents()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
        if (networkAnimator == null)
            networkAnimator = GetComponent<NetworkAnimator>();
        if (_enemyController == null)
            _enemyController = GetComponent<EnemyController>();
        if (_enemyStatus == null)
            _enemyStatus = GetComponent<EnemyStatus>();
        if (_enemyIdentity == null)
            _enemyIdentity = GetComponent<EnemyIdentity>();
    }

    /// <summary>
    /// False on replicas: the server's animator state arrives over the network, so nothing is
    /// timed or resolved here, and only the attack impact is watched for.
    /// </summary>
    public void SetLocalStateDriving(bool driving)
    {
        if (_localStateDriving == driving)
            return;

        _localStateDriving = driving;
        _isAttacking = false;
        _isTakingAttack = false;
        _attackTarget = null;
        _capturedTarget = null;
    }

    private void Update()
    {
        if (!_localStateDriving)
        {
            UpdateReplicaAttackImpact();
            return;
        }

        double now = Time.timeAsDouble;
        if (_isAttacking)
        {
            // A swing ends early without a hit when the controller leaves Attack, for example on
            // death or when the target is dropped.
            if (_enemyController == null || _enemyController.ctrlAnimState != ControlAnimationState.Attack)
            {
                _isAttacking = false;
                _attackTarget = null;
            }
            else
            {
                if (!checkAttack && now >= _attackImpactAt)
                    ResolveAttackImpact();

                if (now >= _attackEndsAt)
                    FinishAttack();
            }
        }

        if (_isTakingAttack && now >= _takeAttackEndsAt)
        {
            _isTakingAttack = false;
            if (_enemyController != null && _enemyController.ctrlAnimState == ControlAnimationState.TakeAtk)
                _enemyController.ctrlAnimState = ControlAnimationState.WaitAttack;
        }

        if (_deathFadeScheduled && now >= _deathFadeAt)
        {
            _deathFadeScheduled = false;
            if (_enemyController != null && _enemyController.ctrlAnimState == ControlAnimationState.Death)
                _enemyController.DeadTransparentSetup();
        }
    }

    /// <summary>
    /// Holds on to the controller's current target for the next swing. Fails, and no swing starts,
    /// while the target is gone or is not a hero that can take damage.
    /// </summary>
    public bool TryCaptureCurrentAttackTarget()
    {
        CacheComponents();
        Target target = _enemyController != null ? _enemyController.target : null;
        if (target == null || !target.IsValid || target.HeroController == null || target.PlayerStatus == null)
        {
            _capturedTarget = null;
            return false;
        }

        _capturedTarget = target;
        return true;
    }

    public void Idle()
    {
        _isTakingAttack = false;
        SetAnimBool(IS_RUNNING, false);
    }

    public void Move()
    {
        _isTakingAttack = false;
        SetAnimBool(IS_RUNNING, true);
    }

    public void Attack()
    {
        StartAttack(false);
    }

    public void CriticalAttack()
    {
        StartAttack(true);
    }

    public void TakeAttack()
    {
        CacheComponents();
        int index = _enemyController != null ? _enemyController.typeTakeAttack : 0;
        SetAnimBool(IS_RUNNING, false);
        SetAnimTrigger(index == 1 ? TAKE_DAMAGE2_STATE : TAKE_DAMAGE1_STATE);

        AnimationClip clip = index >= 0 && index < takeAttack.Count ? takeAttack[index]?.animation : null;
        _isTakingAttack = true;
        _takeAttackEndsAt = Time.timeAsDouble + (clip != null ? clip.length : 0f);
    }

    public void Death()
    {
        CacheComponents();
        _isAttacking = false;
        _isTakingAttack = false;
        _attackTarget = null;
        SetAnimBool(IS_RUNNING, false);
        SetAnimBool(IS_DEAD_BOOL, true);
        if (animator != null)
            animator.Play(DEATH_STATE, 0, 0f);

        // The simulating side starts the fade, which also schedules the despawn, once the death
        // clip has played; replicas start their own fade from EnemyIdentity.
        if (_localStateDriving && _enemyController != null && _enemyController.deadTransperent)
        {
            _deathFadeScheduled = true;
            _deathFadeAt = Time.timeAsDouble + GetDeathPresentationDelay();
        }
    }

    /// <summary>
    /// Seconds the death clip plays before the body starts to fade.
    /// </summary>
    public float GetDeathPresentationDelay()
    {
        AnimationClip clip = death != null ? death.animation : null;
        return clip != null ? Mathf.Max(0f, clip.length) : 0f;
    }

    /// <summary>
    /// The hit effect and hit sound of one attack variant; the index is clamped to the variants
    /// there are. Without any attack data this returns false with no effect and the first hit sound.
    /// </summary>
    public bool TryGetAttackPresentation(bool isCritical, int attackIndex, out GameObject attackFX, out SFXDamageEnemy hitSfx)
    {
        attackFX = null;
        hitSfx = SFXDamageEnemy.EnemyHit1;
        if (!TryGetAttackData(isCritical, attackIndex, out AttackAnimation attackData))
            return false;

        attackFX = attackData.attackFX;
        hitSfx = attackData.soundFX;
        return true;
    }

    private void StartAttack(bool isCritical)
    {
        CacheComponents();
        _isTakingAttack = false;
        _attackTarget = _capturedTarget;
        _capturedTarget = null;
        _attackIsCritical = isCritical;

        List<AttackAnimation> attacks = GetAttackList(isCritical);
        _attackIndex = attacks.Count > 0 ? UnityEngine.Random.Range(0, attacks.Count) : 0;
        TryGetAttackData(isCritical, _attackIndex, out AttackAnimation attackData);

        SetAnimBool(IS_RUNNING, false);
        SetAnimTrigger(isCritical ? CRITICAL_ATTACK_STATE : _attackIndex == 1 ? ATTACK2_STATE : ATTACK1_STATE);

        float duration = GetAttackDuration(attackData);
        float impactFraction = attackData != null ? Mathf.Clamp01(attackData.impactNormalizedTime) : 1f;
        double now = Time.timeAsDouble;
        _attackImpactAt = now + duration * impactFraction;
        _attackEndsAt = now + duration;
        _isAttacking = true;

        // The target's owner is told at swing start, so its client can wait for this swing's
        // impact before it shows the result.
        _attackPresentationId = 0;
        HeroIdentity targetHero = _attackTarget != null ? _attackTarget.HeroIdentity : null;
        if (IsNetworkAuthority() && targetHero != null)
            _attackPresentationId = _enemyIdentity.BeginHeroAutoAttackPresentation(targetHero);
    }

    private void ResolveAttackImpact()
    {
        checkAttack = true;
        Target target = _attackTarget;
        Player.Controller.HeroController.HeroController hero = target != null && target.IsValid ? target.HeroController : null;
        if (hero == null || _enemyStatus == null)
            return;

        TryGetAttackData(_attackIsCritical, _attackIndex, out AttackAnimation attackData);
        float multipleDamage = attackData != null ? attackData.multipleDamage : 1f;
        bool didHit = hero.GetDamage(
            _enemyStatus,
            _enemyStatus.status.atk * multipleDamage,
            _enemyStatus.status.accuracy,
            attackData != null ? attackData.flichValue : 0f,
            attackData != null ? attackData.attackFX : null,
            attackData != null ? attackData.soundFX : SFXDamageEnemy.EnemyHit1,
            out int damage,
            out bool didFlinch,
            out bool died);

        if (!IsNetworkAuthority() || target.HeroIdentity == null)
            return;

        _enemyIdentity.NotifyHeroAutoAttackPresentation(target.HeroIdentity, _attackPresentationId,
            _attackIsCritical, _attackIndex, didHit, damage, didFlinch, died);
        // A host also draws this swing, and its impact is reached now.
        _enemyIdentity.NotifyHeroAutoAttackAnimationImpact();
    }

    private void FinishAttack()
    {
        _isAttacking = false;
        _attackTarget = null;
        if (_enemyController != null && _enemyController.ctrlAnimState == ControlAnimationState.Attack)
            _enemyController.ctrlAnimState = ControlAnimationState.WaitAttack;
    }

    /// <summary>
    /// Reports the impact once per attack state entered by the replicated animator, when its
    /// normalized time passes the impact point of the matching attack variant.
    /// </summary>
    private void UpdateReplicaAttackImpact()
    {
        if (animator == null || _enemyIdentity == null)
            return;

        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        int stateHash = stateInfo.shortNameHash;
        bool isCritical = stateHash == CRITICAL_ATTACK_STATE;
        if (!isCritical && stateHash != ATTACK1_STATE && stateHash != ATTACK2_STATE)
        {
            _replicaAttackStateHash = 0;
            return;
        }

        // A new attack state, or the same state started over, begins a new swing.
        if (stateHash != _replicaAttackStateHash || stateInfo.normalizedTime < _replicaAttackNormalizedTime)
        {
            _replicaAttackStateHash = stateHash;
            _replicaImpactReported = false;
        }

        _replicaAttackNormalizedTime = stateInfo.normalizedTime;
        if (_replicaImpactReported)
            return;

        TryGetAttackData(isCritical, stateHash == ATTACK2_STATE ? 1 : 0, out AttackAnimation attackData);
        float impactFraction = attackData != null ? attackData.impactNormalizedTime : 1f;
        if (stateInfo.normalizedTime < impactFraction)
            return;

        _replicaImpactReported = true;
        _enemyIdentity.NotifyHeroAutoAttackAnimationImpact();
    }

    private List<AttackAnimation> GetAttackList(bool isCritical)
    {
        if (isCritical && criticalAttack != null && criticalAttack.Count > 0)
            return criticalAttack;

        return normalAttack ?? new List<AttackAnimation>();
    }

    private bool TryGetAttackData(bool isCritical, int attackIndex, out AttackAnimation attackData)
    {
        attackData = null;
        List<AttackAnimation> attacks = GetAttackList(isCritical);
        if (attacks.Count == 0)
            return false;

        attackData = attacks[Mathf.Clamp(attackIndex, 0, attacks.Count - 1)];
        return attackData != null;
    }

    private static float GetAttackDuration(AttackAnimation attackData)
    {
        if (attackData == null)
            return DEFAULT_ATTACK_SECONDS;
        if (attackData.animation != null && attackData.animation.length > 0f)
            return attackData.animation.length;

        return attackData.attackTimer > 0f ? attackData.attackTimer : DEFAULT_ATTACK_SECONDS;
    }

    /// <summary>
    /// True on the server of a spawned enemy, where hero-hit presentation is sent to the hero's
    /// owner; offline the hero's GetDamage shows the hit itself.
    /// </summary>
    private bool IsNetworkAuthority()
    {
        return _enemyIdentity != null && _enemyIdentity.isSpawned && _enemyIdentity.isServer;
    }

    private bool UseNetworkAnimator => networkAnimator != null && networkAnimator.enabled && networkAnimator.isSpawned;

    private void SetAnimBool(int hash, bool value)
    {
        if (UseNetworkAnimator)
            networkAnimator.SetBool(hash, value);
        else if (animator != null)
            animator.SetBool(hash, value);
    }

    private void SetAnimTrigger(int hash)
    {
        if (UseNetworkAnimator)
            networkAnimator.SetTrigger(hash);
        else if (animator != null)
            animator.SetTrigger(hash);
    }
}
