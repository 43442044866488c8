using Cysharp.Threading.Tasks;
using Game;
using Game.Chat;
using Game.Controller;
using Game.Core.Classes;
using Game.Skill;
using Game.Skill.Enum;
using Game.Slot;
using Game.Slot.Enum;
using Game.StatusEffects;
using NorroVel.Localizations;
using NorroVel.Windows;
using Google.Protobuf;
using Helpers;
using Menu;
using Newtonsoft.Json;
using Player.Camera;
using Player.Controller.PlayerAnimation;
using Player.Controller.PlayerSkill;
using Server;
using Server.Party;
using Server.Trade;
using PurrNet;
using Sound;
using System;
using System.Linq;
using TMPro;
using UI.Message;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using VContainer;

namespace Player.Controller.HeroController
{
    [RequireComponent(typeof(CharacterController))]
    [RequireComponent(typeof(AnimationManager))]
    [RequireComponent(typeof(PlayerStatus))]
    [RequireComponent(typeof(PlayerSkill.PlayerSkill))]
    [RequireComponent(typeof(HeroIdentity))]
    [RequireComponent(typeof(HeroCombatNetwork))]
    [RequireComponent(typeof(HeroSkillEffectNetwork))]
    public class HeroController : AController
    {
        /// <summary>
        /// Upper bound for the respawn loading popup: if no reborn reply closes it first, the
        /// timeout task closes it after 8 seconds.
        /// </summary>
        private const int RespawnLoadingTimeoutMs = 8000;
        /// <summary>
        /// Minimum time the respawn popup stays open, measured from _respawnLoadingOpenedAt; a
        /// reborn reply that arrives sooner waits out the rest.
        /// </summary>
        private const int RespawnLoadingMinVisibleMs = 2000;
        /// <summary>
        /// The four DeathDrop values are only read by ChanceDropItem, which runs only when there is
        /// no NetworkManager; networked deaths use the PlayerPvpRules values instead.
        /// </summary>
        private const int DeathDropMinLevel = 5;
        private const float DeathDropChancePercent = 4f;
        private const int DeathDropRounds = 2;
        private const int DeathDropMaxItems = 2;
        /// <summary>
        /// Popup opened by ShowRespawnLoading and reused if the hero dies again before it closes;
        /// set back to null only by CloseRespawnLoading.
        /// </summary>
        private UI.Popups.PopupShadow _respawnLoadingPopup;
        /// <summary>
        /// Generation counter for the respawn popup: each show and each close increments it, and
        /// async close tasks compare their captured value so a stale task never closes a newer
        /// popup.
        /// </summary>
        private int _respawnLoadingRequestId;
        private float _respawnLoadingOpenedAt;
        private const float CommandPickupSearchDistance = 5f;
        private const float CommandPickupCollectDistance = 1f;
        private const float ItemPickupInteractionDistance = 0.75f;
        private const float CommandNextTargetMinSearchDistance = 5f;
        /// <summary>
        /// Static buffers are shared by every hero instance; OverlapSphereNonAlloc fills at most 16
        /// item colliders and 32 enemy colliders, and anything beyond that is not considered by the
        /// searches.
        /// </summary>
        private static readonly Collider[] CommandPickupOverlapBuffer = new Collider[16];
        private static readonly Collider[] CommandTargetOverlapBuffer = new Collider[32];
        /// <summary>
        /// True while a Pickup command is walking the hero toward an item; InteractObject then
        /// requests the pickup on arrival instead of treating it as a plain click.
        /// </summary>
        private bool _isCommandPickupMovePending;
        /// <summary>
        /// Set when a pickup request has been sent and cleared in the finally block of
        /// CompletePickupInteractionAsync; while set, further pickup requests report success
        /// without sending anything.
        /// </summary>
        private bool _isPickupRequestPending;
        /// <summary>
        /// The targetMoveTo that was active when the pickup request started, used to tell whether
        /// the player has clicked elsewhere since.
        /// </summary>
        private Target _pickupInteractionTarget;
        /// <summary>
        /// Stops all movement, optionally drops the selected target, and returns the hero to Idle;
        /// attack latches are cleared 0.1 seconds later through ResetCheckAttack rather than at
        /// once.
        /// </summary>
        public void ResetState(bool clearTarget = false, bool delayTargetPanelHide = false)
        {
            _isCommandPickupMovePending = false;
            _moveSpeed = 0;
            _movedir = Vector3.zero;
            _destinationDistance = 0;
            // Setting the destination to the current position makes the point-move branch of
            // HandleTargetNonInteraction see a distance of 0 and keep the hero still.
            _destinationPosition = transform.position;
            ResetStuckMovementGuard();
            if (clearTarget)
            {
                ClearSelectedTarget(delayTargetPanelHide);
            }

            CtrlAnimState = ControlAnimationState.Idle;
            alreadyLockSkill = false;
            // Invoke by name runs ResetCheckAttack after 0.1 seconds of game time; a second call
            // before then queues a second invocation.
            Invoke(nameof(ResetCheckAttack), 0.1f);
        }

        /// <summary>
        /// Ends an attack skill: with resumeBasicAttack true only the suppression flag is lifted,
        /// so HandleTargetInteraction walks to or attacks the current target again; with false
        /// every auto-attack latch is cleared and target auto-attack stays suppressed.
        /// </summary>
        public void ResetAfterAttackSkill(bool resumeBasicAttack)
        {
            ResetState();
            UseSkill = false;
            UseFreeSkill = false;

            if (resumeBasicAttack)
            {
                _suppressTargetAutoAttack = false;
                return;
            }

            AutoAttack = false;
            _onceAttack = false;
            _delayAttack = 0;
            _suppressTargetAutoAttack = true;
        }

        /// <summary>
        /// True only when auto-attack was not suppressed and the current target still passes
        /// CanStartAutoAttack.
        /// </summary>
        public bool CanResumeAutoAttackAfterSkill()
        {
            return !_suppressTargetAutoAttack && CanStartAutoAttack();
        }

        /// <summary>
        /// Accepts a live, valid combat target; a player target must also pass
        /// CanAttackPlayerTarget. As a side effect, if either the target or the last selection is a
        /// dead combatant, the selection is cleared with a delayed HP panel hide.
        /// </summary>
        public bool CanStartAutoAttack()
        {
            if (target != null && target.IsValid && target.IsCombatTarget && !IsCombatTargetDead(target))
            {
                return target.HeroIdentity == null || CanAttackPlayerTarget(target.HeroIdentity);
            }

            if (IsCombatTargetDead(target) || IsCombatTargetDead(lastTarget))
            {
                ClearSelectedTarget(delayPanelHide: true);
            }

            return false;
        }

        public bool CanStartPvpAttack()
        {
            return CanStartPvpAttack(null);
        }

        /// <summary>
        /// Blocks a PvP attack when the attacker, or the given target, stands inside PeacefulZone;
        /// the parameterless overload passes null so only the attacker's position counts.
        /// </summary>
        private bool CanStartPvpAttack(HeroIdentity targetIdentity)
        {
            var attackerInPeacefulZone = PeacefulZone.Contains(transform.position);
            if (!attackerInPeacefulZone &&
                (targetIdentity == null || !PeacefulZone.Contains(targetIdentity.transform.position)))
            {
                // A successful check resets the remembered warning so the next blocked attempt
                // logs again.
                _peacefulZoneAttackWarningKey = LockitKey.none;
                return true;
            }
            // The warning key depends on whether the attacker itself is inside the zone or only
            // the target is.
            var warningKey = (LockitKey)(attackerInPeacefulZone ? 250 : 1198);
            // The same warning is logged once and then suppressed until the blocking reason
            // changes or the warning is reset, so holding an attack does not flood the chat log.
            if (_peacefulZoneAttackWarningKey != warningKey)
            {
                _peacefulZoneAttackWarningKey = warningKey;
                GLog.I?.AddPersonalMessages(
                    _heroIdentity,
                    GLogMessageType.System,
                    LocalizationManager.TranslateKey(warningKey),
                    Color.yellow);
            }
            return false;
        }

        private LockitKey _peacefulZoneAttackWarningKey = LockitKey.none;
        /// <summary>
        /// Lets other code force the next peaceful-zone warning to be shown again.
        /// </summary>
        internal void ResetPeacefulZoneAttackWarning() => _peacefulZoneAttackWarningKey = LockitKey.none;

        /// <summary>
        /// Clears the selection only when the defeated enemy is the current target or the last
        /// selected target; any other enemy's death, or a null identity, leaves the selection
        /// alone.
        /// </summary>
        public void ClearDefeatedEnemyTarget(EnemyIdentity enemyIdentity)
        {
            if (enemyIdentity == null ||
                target?.EnemyIdentity != enemyIdentity && lastTarget?.EnemyIdentity != enemyIdentity)
            {
                return;
            }

            ClearSelectedTarget(delayPanelHide: true);
            CtrlAnimState = ControlAnimationState.Idle;
        }

        /// <summary>
        /// After a skill resolves on an enemy that is still the current target, lifts the
        /// suppression and puts the hero back into WaitAttack so basic attacks continue.
        /// </summary>
        public void ResumeAutoAttackAfterSkillResolution(EnemyIdentity enemyIdentity)
        {
            if (enemyIdentity == null || target?.EnemyIdentity != enemyIdentity || !CanStartAutoAttack())
            {
                return;
            }

            _suppressTargetAutoAttack = false;
            CtrlAnimState = ControlAnimationState.WaitAttack;
        }

        /// <summary>
        /// Scheduled by Invoke from ResetState and ResetBeforeCast to clear the one-shot attack
        /// latch and the attack delay.
        /// </summary>
        private void ResetCheckAttack()
        {
            _onceAttack = false;
            _delayAttack = 0;
        }

        /// <summary>
        /// Like ResetState but keeps the target and the animation state, so a cast can start from
        /// where the hero stands.
        /// </summary>
        public void ResetBeforeCast()
        {
            _moveSpeed = 0;
            _movedir = Vector3.zero;
            _destinationDistance = 0;
            _destinationPosition = transform.position;
            ResetStuckMovementGuard();
            alreadyLockSkill = false;

            Invoke(nameof(ResetCheckAttack), 0.1f);
        }

        /// <summary>
        /// Stops motion and pins the destination to the current position; also restarts the
        /// stuck-movement sampling.
        /// </summary>
        private void ResetMove()
        {
            _moveSpeed = 0;
            _movedir = Vector3.zero;
            _destinationDistance = 0;
            _destinationPosition = transform.position;
            ResetStuckMovementGuard();
        }

        /// <summary>
        /// Clears skill, cursor, movement and target state for a dead hero, and cancels any
        /// enemy-skill approval request on the server.
        /// </summary>
        public void DeadReset()
        {
            ClearPendingEnemySkillIntent(true);
            UseSkill = false;
            ClientSettings.Instance.SetMouseCursor(0);
            castid = 0;
            SkillRange = 0;
            _moveSpeed = 0;
            _movedir = Vector3.zero;
            _destinationDistance = 0;
            _destinationPosition = transform.position;
            ResetStuckMovementGuard();
            ClearSelectedEnemyName();
            target = null;
        }

        /// <summary>
        /// The Death state is set on every runtime, but only the owning client (or an offline game)
        /// closes windows, blocks new ones and plays the replicated death animation.
        /// </summary>
        public void EnterDeathState()
        {
            ClearPendingEnemySkillIntent(true);
            // Captured before the state changes, only for the log line below.
            var wasDead = CtrlAnimState == ControlAnimationState.Death;
            CtrlAnimState = ControlAnimationState.Death;
            if (IsDedicatedServerRuntime())
            {
                return;
            }
            if (NetworkManager.main != null && _heroIdentity != null && !_heroIdentity.isOwner)
            {
                return;
            }

            Debug.Log($"[DEATH_UI] enter hero={name} frame={Time.frameCount} time={Time.realtimeSinceStartup:F3} " +
                      $"wasAlreadyDead={wasDead} windowsManagerMissing={WindowsManager == null}");
            // Gameplay windows are blocked before everything is closed so nothing can reopen
            // during the death screen; ApplyServerReborn does not lift this block in the code
            // shown.
            WindowsManager?.SetGameplayWindowOpeningBlocked(true);
            WindowsManager?.CloseAllWindowsFast();
            WindowsManager?.CloseAllPopUpsFast();
            Debug.Log($"[DEATH_UI] close_popups_requested hero={name} frame={Time.frameCount}");
            animationManager?.PlayReplicatedDeath();
        }

        public void GetDamage(EnemyStatus enemyStatus, float targetAttack, float targetAccuracy, float flinchRate,
            GameObject atkEffect, SFXDamageEnemy atksfx)
        {
            GetDamage(enemyStatus, targetAttack, targetAccuracy, flinchRate, atkEffect, atksfx,
                out _, out _, out _);
        }

        /// <summary>
        /// Resolves one enemy auto-attack against this hero: rolls hit against evasion, computes
        /// damage from attack and defence with a random spread, applies it through PlayerStatus,
        /// then handles death (cast break, log, drop chance) or flinch. Returns false on a miss,
        /// missing dependencies or a refused application; the out values report the result for
        /// replication.
        /// </summary>
        public bool GetDamage(EnemyStatus enemyStatus, float targetAttack, float targetAccuracy, float flinchRate,
            GameObject atkEffect, SFXDamageEnemy atksfx, out int damage, out bool didFlinch, out bool died)
        {
            damage = 0;
            didFlinch = false;
            died = false;

            _playerStatus?.LogVitalsTrace(
                $"HeroController.GetDamage begin enemy={enemyStatus?.enemyName ?? "null"} attack={targetAttack:0.###} accuracy={targetAccuracy:0.###} flinch={flinchRate:0.###}");
            if (_playerStatus == null || enemyStatus == null)
            {
                Debug.LogWarning($"[HeroController] Skip GetDamage on {name}: missing combat dependencies.");
                return false;
            }

            // True offline or on a pure client and false on any server instance, including a host;
            // only the sound, chat log, floating text and hit effect depend on it, the damage
            // itself is applied either way.
            var isAuthoritativeDamage = NetworkManager.main == null || !NetworkManager.main.isServer;

            // A miss ends the method before any damage is computed, so damage stays 0 and
            // didFlinch and died stay false.
            var hitChance = Game.Combat.LineageDamageFormula.RollHit(
                targetAccuracy,
                _playerStatus.statusCal.evasion);
            if (!hitChance)
            {
                _playerStatus.LogVitalsTrace(
                    $"HeroController.GetDamage miss enemy={enemyStatus.enemyName} accuracy={targetAccuracy:0.###} evasion={_playerStatus.statusCal.evasion}");
                if (isAuthoritativeDamage)
                {
                    AudioGameManager.Instance?.PlayMissEnemySound();
                }

                if (isAuthoritativeDamage)
                {
                    GLog.I?.AddPersonalMessages(
                        _heroIdentity,
                        GLogMessageType.Damage,
                        LocalizationManager.TranslateKey(LockitKey.log_mess_took_evation),
                        new System.Collections.Generic.List<object> { enemyStatus.enemyName },
                        Color.white);
                    InitTextDamage(Color.white, "Miss");
                }
                return false;
            }

            var rawDamage = Game.Combat.LineageDamageFormula.CalculateAutoAttackDamage(
                targetAttack,
                _playerStatus.statusCal.def,
                1f,
                null);
            // A ±10% spread then floor: a raw 50 gives a value in 45..54, e.g. 50 × 0.93 = 46.5
            // becomes 46.
            var variedDamage = Mathf.FloorToInt(rawDamage * UnityEngine.Random.Range(0.9f, 1.1f));
            // A result of 0 or less becomes 1, so every hit removes at least one HP.
            damage = variedDamage <= 0 ? 1 : variedDamage;
            _playerStatus.LogVitalsTrace(
                $"HeroController.GetDamage hit enemy={enemyStatus.enemyName} rawDamage={rawDamage:0.###} finalDamage={damage} hpBefore={_playerStatus.statusCal.hp}/{_playerStatus.hpMax}");

            if (isAuthoritativeDamage)
            {
                AudioGameManager.Instance?.PlaySoundDamage(atksfx);
            }

            if (atkEffect && isAuthoritativeDamage)
            {
                var damageEffect = UnityProxy.Instantiate(atkEffect, transform);
                _ = damageEffect != null;
            }

            if (isAuthoritativeDamage)
            {
                GLog.I?.AddPersonalMessages(
                    _heroIdentity,
                    GLogMessageType.Damage,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_took_damage),
                    new System.Collections.Generic.List<object> { damage, enemyStatus.enemyName },
                    Color.red);
                InitTextDamage(Color.red, damage.ToString());
            }

            // If PlayerStatus refuses the damage the method returns false, even though the hit
            // sound, log line and floating text above have already been produced.
            if (!_playerStatus.TryApplyDamage(damage, PlayerDamageSource.Enemy, false))
            {
                return false;
            }

            // Death is read from HP after application rather than predicted from the damage value.
            died = _playerStatus.statusCal.hp <= 0;
            _playerStatus.LogVitalsTrace(
                $"HeroController.GetDamage after Apply damage={damage} hpNow={_playerStatus.statusCal.hp}/{_playerStatus.hpMax} died={died}");
            if (isAuthoritativeDamage)
            {
                GetDamageColorReset();
            }

            if (died)
            {
                _playerSkill?.CastBreak();
                LogHeroDeath();
                ChanceDropItem();
            }
            else
            {
                // flinchValue is a meter drained by each surviving hit: starting at 10 with a rate
                // of 4, hits leave 6, 2, then -2, and the third hit flinches and refills the meter
                // to StartFlinchValue.
                flinchValue -= flinchRate;
                if (flinchValue <= 0)
                {
                    didFlinch = true;
                    flinchValue = StartFlinchValue;
                }
            }

            // E is a short-named event hub outside this code; here it is told that player status
            // changed.
            E?.OnChangePlayerStatus();
            return true;
        }

        /// <summary>
        /// Replays on a client a hit already resolved elsewhere: plays the sound, effect, log and
        /// floating text for the given result without touching HP; death switches to the death
        /// state and a flinch plays the hit reaction animation.
        /// </summary>
        public void ApplyEnemyHitPresentation(
            bool didHit,
            int damage,
            string enemyName,
            bool didFlinch,
            bool died,
            GameObject atkEffect,
            SFXDamageEnemy atksfx)
        {
            if (IsDedicatedServerRuntime())
            {
                return;
            }
            if (!didHit)
            {
                AudioGameManager.Instance?.PlayMissEnemySound();
                GLog.I?.AddPersonalMessages(
                    _heroIdentity,
                    GLogMessageType.Damage,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_took_evation),
                    new System.Collections.Generic.List<object> { enemyName },
                    Color.white);
                InitTextDamage(Color.white, "Miss");
                return;
            }

            AudioGameManager.Instance?.PlaySoundDamage(atksfx);
            if (atkEffect)
            {
                var damageEffect = UnityProxy.Instantiate(atkEffect, transform);
                if (damageEffect != null)
                {
                    // The effect is parented to the hero and then snapped to the hero's origin.
                    damageEffect.transform.localPosition = Vector3.zero;
                }
            }

            GLog.I?.AddPersonalMessages(
                _heroIdentity,
                GLogMessageType.Damage,
                LocalizationManager.TranslateKey(LockitKey.log_mess_took_damage),
                new System.Collections.Generic.List<object> { damage, enemyName },
                Color.red);
            InitTextDamage(Color.red, damage.ToString());
            GetDamageColorReset();

            if (died)
            {
                LogHeroDeath();
                EnterDeathState();
                return;
            }

            if (didFlinch)
            {
                animationManager?.PlayReplicatedTakeAttack(typeTakeAttack);
            }
        }

        /// <summary>
        /// Applies player-versus-player damage decided elsewhere. Zero or negative damage and an
        /// already dead hero are rejected; a negative flinch rate is treated as 0, and a flinch
        /// here also breaks the current cast.
        /// </summary>
        public bool ReceivePvpDamage(int damage, float flinchRate, bool spawnDamageText, out bool didFlinch, out bool died)
        {
            didFlinch = false;
            died = false;
            _playerStatus?.LogVitalsTrace(
                $"ReceivePvpDamage begin damage={damage} flinch={flinchRate:0.###} spawnText={spawnDamageText}");
            if (_playerStatus == null || damage <= 0 || _playerStatus.statusCal.hp <= 0)
            {
                _playerStatus?.LogVitalsTrace(
                    $"ReceivePvpDamage rejected damage={damage} hasStatus={_playerStatus != null} hp={_playerStatus?.statusCal.hp ?? -1}");
                return false;
            }

            if (!_playerStatus.TryApplyDamage(damage, PlayerDamageSource.Player, spawnDamageText))
            {
                return false;
            }

            died = _playerStatus.statusCal.hp <= 0;
            _playerStatus.LogVitalsTrace(
                $"ReceivePvpDamage applied damage={damage} hpNow={_playerStatus.statusCal.hp}/{_playerStatus.hpMax} died={died}");
            // A lethal hit skips the flinch meter entirely, leaving it at its last value until
            // ApplyServerReborn refills it.
            if (died)
            {
                _playerSkill?.CastBreak();
                E?.OnChangePlayerStatus();
                return true;
            }

            flinchValue -= Mathf.Max(0f, flinchRate);
            if (flinchValue <= 0f)
            {
                didFlinch = true;
                flinchValue = StartFlinchValue;
                _playerSkill?.CastBreak();
            }

            E?.OnChangePlayerStatus();
            return true;
        }

        /// <summary>
        /// Client-side visuals for a PvP hit: tint reset, death state, or the hit reaction
        /// animation.
        /// </summary>
        public void ApplyPvpHitPresentation(bool playHitReaction, bool isDead)
        {
            if (IsDedicatedServerRuntime())
            {
                return;
            }
            GetDamageColorReset();
            if (isDead)
            {
                EnterDeathState();
                return;
            }

            if (playHitReaction)
            {
                animationManager?.PlayReplicatedTakeAttack(typeTakeAttack);
            }
        }

        /// <summary>
        /// Drops a defeated player from the current target and from the last selection
        /// independently; auto-attack stops if either matched, and movement is reset only when the
        /// active target was that player.
        /// </summary>
        public void ClearDefeatedPvpTarget(HeroIdentity defeatedHero)
        {
            if (defeatedHero == null)
            {
                return;
            }

            var wasSelected = target?.HeroIdentity == defeatedHero;
            var wasLastSelected = lastTarget?.HeroIdentity == defeatedHero;
            if (!wasSelected && !wasLastSelected)
            {
                return;
            }

            AutoAttack = false;
            if (wasSelected)
            {
                ClearSelectedEnemyName();
                target = null;
                targetMoveTo = null;
                ResetMove();
                CtrlAnimState = ControlAnimationState.Idle;
            }

            if (wasLastSelected)
            {
                ClearSelectedEnemyName();
                SetSelectedTarget(null);
            }

            EnemyHP.Instance?.ShowHPbar(false);
            ClientSettings.Instance?.SetMouseCursor(0);
        }

        /// <summary>
        /// Server-side PvP death drop, run at most once per life: _isCanDropItem is consumed here
        /// and only set again by ApplyServerReborn. Whether anything drops depends on
        /// PlayerPvpRules judging the hero's karma and PK kills.
        /// </summary>
        internal void ApplyServerPvpDeathDrop()
        {
            if (_heroIdentity == null || !_heroIdentity.isServer || !_isCanDropItem)
            {
                return;
            }

            _isCanDropItem = false;
            if (PlayerPvpRules.CanDropOnDeath(_heroIdentity.Karma, _heroIdentity.PkKills))
            {
                _gameManager?.DropService?.TryDropItemsOnDeath(PlayerPvpRules.PK_DROP_CHANCE_PERCENT, PlayerPvpRules.PK_DROP_ROUNDS, PlayerPvpRules.PK_DROP_MAX_ITEMS);
            }
        }

        /// <summary>
        /// Offline-only death drop. The once-per-life flag is consumed before the level check, so a
        /// death below level 5 uses up the chance for that life without dropping anything.
        /// </summary>
        private void ChanceDropItem()
        {
            if (NetworkManager.main != null)
            {
                return;
            }

            if (!_isCanDropItem)
            {
                return;
            }

            _isCanDropItem = false;

            var heroLevel = _playerStatus != null ? _playerStatus.status.lv : 0;
            // Example: a level 4 hero returns here; a level 5 hero makes 2 rounds at 4% each, with
            // at most 2 items.
            if (heroLevel < DeathDropMinLevel)
            {
                return;
            }

            _gameManager?.DropService?.TryDropItemsOnDeath(DeathDropChancePercent, DeathDropRounds,
                DeathDropMaxItems);
        }

        private void LogHeroDeath()
        {
            if (IsDedicatedServerRuntime())
            {
                return;
            }
            GLog.I?.AddPersonalMessages(
                _heroIdentity,
                GLogMessageType.Death,
                LocalizationManager.TranslateKey(LockitKey.log_mess_character_death),
                Color.red);
        }

        /// <summary>
        /// True only for a server that is not also a client; a host is both and returns false, so
        /// hosts still run presentation code.
        /// </summary>
        private static bool IsDedicatedServerRuntime()
        {
            return NetworkManager.main != null
                && NetworkManager.main.isServer
                && !NetworkManager.main.isClient;
        }

        /// <summary>
        /// Called once the hero is within interaction distance of targetMoveTo, which must be
        /// non-null. NPCs open their dialog; items try the command-pickup path and then a direct
        /// pickup request, and a started request returns early so targetMoveTo stays set for the
        /// pending-pickup check in HandleTargetNonInteraction.
        /// </summary>
        private void InteractObject()
        {
            if (targetMoveTo.TargetObject.CompareTag("Npc"))
            {
                targetMoveTo.TargetObject.GetComponent<Npc.NpcController>().CallDialogBox();
            }
            else if (targetMoveTo.TargetObject.CompareTag("Item"))
            {
                Debug.Log($"[PICKUP CLIENT] InteractObject item branch. target={targetMoveTo.TargetObject.name} commandPending={_isCommandPickupMovePending} heroPosition={transform.position} targetPosition={targetMoveTo.TargetPosition}");
                if (TryCompleteCommandPickupInteraction())
                {
                    return;
                }

                if (TryRequestPickup(targetMoveTo.TargetObject))
                {
                    return;
                }
            }

            // Reached for NPCs, for other tags and when no pickup request could be started; the
            // walk target is dropped and the hero returns to Idle.
            _isCommandPickupMovePending = false;
            ResetState();
            targetMoveTo = null;
        }

        /// <summary>
        /// Moves the hero and the main camera to the spawn point found by tag in Start;
        /// DeadSpawnPoint must be set or this throws.
        /// </summary>
        public void ReturnToRespawnPoint()
        {
            transform.position = DeadSpawnPoint.transform.position;
            UnityEngine.Camera.main.transform.position = DeadSpawnPoint.transform.position;
        }

        /// <summary>
        /// Asks the server to revive the hero. The loading popup is shown only on the owning client
        /// while HP is 0 or below; the actual revival arrives later through ApplyServerReborn.
        /// </summary>
        public void Reborn()
        {
            if (ShouldShowRespawnLoading())
            {
                ShowRespawnLoading();
            }
            _heroIdentity?.RequestReborn();
        }

        /// <summary>
        /// Applies a server reborn result. Progression is applied before vitals, then every combat,
        /// skill, movement and selection field is reset, the drop chance is re-armed and the
        /// animation is restarted; the owning client (or an offline game) also clears status
        /// effects, restarts regeneration, logs the result, saves status and closes the respawn
        /// popup.
        /// </summary>
        public void ApplyServerReborn(int playerLevel, int currentHp, int currentMp, int currentExp, int lostExp, Vector3 position)
        {
            ClearPendingEnemySkillIntent(true);
            CtrlAnimState = ControlAnimationState.Idle;
            _playerStatus.ApplyReplicatedDeathProgression(playerLevel, currentExp);
            _playerStatus.ApplyReplicatedVitals(currentHp, currentMp);
            if (_playerStatus.PlayerStatusProgress != null)
            {
                _playerStatus.PlayerStatusProgress.CurrentPosition = position;
            }

            // Offline, a hero without identity, and the owner all count as the authoritative
            // client; remote copies only get the state reset.
            var isAuthoritativeClient = NetworkManager.main == null ||
                                        _heroIdentity == null ||
                                        _heroIdentity.isOwner;
            _playerSkill?.ResetAfterReborn(isAuthoritativeClient);
            if (isAuthoritativeClient)
            {
                _playerStatus.ClearStatusEffectsOnDeath();
                _playerStatus.StartRegen();
            }

            _isCanDropItem = true;
            AutoAttack = false;
            UseSkill = false;
            UseFreeSkill = false;
            castid = 0;
            SkillRange = 0;
            _moveSpeed = 0;
            _movedir = Vector3.zero;
            _destinationDistance = 0;
            _destinationPosition = transform.position;
            ResetStuckMovementGuard();
            ClearSelectedEnemyName();
            target = null;
            SetSelectedTarget(null);
            targetMoveTo = null;
            _getSkillTarget = false;
            alreadyLockSkill = false;
            _onceAttack = false;
            _delayAttack = 0;
            flinchValue = StartFlinchValue;
            // The animation manager's dead-reset latch is cleared before Reborn so the next death
            // can run its reset again.
            animationManager.oneCheckDeadReset = false;
            animationManager.Reborn();
            // Subscribers learn the new position before the owner-only logging below.
            OnChangePlayerPosition?.Invoke(position);

            if (isAuthoritativeClient)
            {
                GLog.I?.AddPersonalMessages(
                    _heroIdentity,
                    GLogMessageType.Death,
                    LocalizationManager.TranslateKey(LockitKey.log_mess_reborn),
                    new System.Collections.Generic.List<object> { currentHp, currentMp },
                    Color.green);
                // The experience-loss line is only logged when something was actually lost.
                if (lostExp > 0)
                {
                    GLog.I?.AddPersonalMessages(
                        _heroIdentity,
                        GLogMessageType.Death,
                        LocalizationManager.TranslateKey(LockitKey.log_mess_death_exp_lost),
                        new System.Collections.Generic.List<object> { lostExp },
                        Color.yellow);
                }

                EnemyHP.Instance?.ShowHPbar(false);
                ClientSettings.Instance?.SetMouseCursor(0);
                _playerStatus.SettingsStatusSave(true, false);
                // Fire-and-forget; the task itself respects the minimum visible time and the
                // request counter.
                CloseRespawnLoadingAfterCameraSettles().Forget();
            }
        }

        /// <summary>
        /// Shows the popup only on a non-server runtime, only while HP is 0 or below (or status is
        /// missing), and only for the owner or an offline game.
        /// </summary>
        private bool ShouldShowRespawnLoading()
        {
            if (IsDedicatedServerRuntime())
            {
                return false;
            }
            if (_playerStatus != null && _playerStatus.statusCal.hp > 0)
            {
                return false;
            }
            return NetworkManager.main == null || _heroIdentity == null || _heroIdentity.isOwner;
        }

        /// <summary>
        /// Bumping the request counter invalidates any earlier close tasks before a new timeout
        /// task is started with the new value; if the popup cannot be opened no timeout task is
        /// started.
        /// </summary>
        private void ShowRespawnLoading()
        {
            _respawnLoadingRequestId++;
            _respawnLoadingOpenedAt = Time.realtimeSinceStartup;
            if (_respawnLoadingPopup == null)
            {
                _respawnLoadingPopup = WindowsManager?.Open<UI.Popups.PopupShadow>();
            }
            if (_respawnLoadingPopup == null)
            {
                return;
            }

            _respawnLoadingPopup.InitPersistent();
            CloseRespawnLoadingOnTimeoutAsync(_respawnLoadingRequestId).Forget();
        }

        /// <summary>
        /// Waits until the popup has been visible for RespawnLoadingMinVisibleMs and then two
        /// LastPostLateUpdate frames before closing it. Example: opened 0.5 s ago, it waits
        /// ceil(2000 − 500) = 1500 ms; opened 3 s ago, the remaining time is negative and it does
        /// not wait.
        /// </summary>
        private async UniTaskVoid CloseRespawnLoadingAfterCameraSettles()
        {
            // Captured up front so a show or close that happens during the waits makes this task
            // do nothing.
            var requestId = _respawnLoadingRequestId;
            var cancellationToken = this.GetCancellationTokenOnDestroy();
            try
            {
                var waitedMs = (Time.realtimeSinceStartup - _respawnLoadingOpenedAt) * 1000f;
                var remainingWaitMs = Mathf.CeilToInt(RespawnLoadingMinVisibleMs - waitedMs);
                if (remainingWaitMs > 0)
                {
                    await UniTask.Delay(remainingWaitMs, cancellationToken: cancellationToken);
                }
                // Respawn moves the hero to another scene location. Let the
                // authoritative hero snapshot and owning WowCamera LateUpdate
                // publish both transforms before opening the gameplay UI again.
                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);
                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Destroying the hero cancels the waits and leaves the popup as it is.
                return;
            }

            if (requestId != _respawnLoadingRequestId)
            {
                return;
            }

            CloseRespawnLoading();
        }

        /// <summary>
        /// Safety close for the popup shown with the given request id; a later show or close has
        /// changed the counter and makes this a no-op.
        /// </summary>
        private async UniTaskVoid CloseRespawnLoadingOnTimeoutAsync(int requestId)
        {
            try
            {
                await UniTask.Delay(RespawnLoadingTimeoutMs, cancellationToken: this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (requestId != _respawnLoadingRequestId)
            {
                return;
            }

            CloseRespawnLoading();
        }

        /// <summary>
        /// Always bumps the counter, even when no popup is open, so every outstanding close task
        /// becomes stale.
        /// </summary>
        private void CloseRespawnLoading()
        {
            _respawnLoadingRequestId++;
            if (_respawnLoadingPopup == null)
            {
                return;
            }

            WindowsManager?.Close(_respawnLoadingPopup);
            _respawnLoadingPopup = null;
        }

        /// <summary>
        /// Raised with the new position after a reborn or teleport, and with the position before
        /// moving when a ground click sets a destination.
        /// </summary>
        public event Action<Vector3> OnChangePlayerPosition;

        /// <summary>
        /// Entry point for a skill id: command skills go to the indexed command executor, every
        /// other category to CastActiveSkillAtOnce. Returns false when the skill component is
        /// missing.
        /// </summary>
        public bool UseSkillOrCommand(int skillId)
        {
            if (_playerSkill == null)
            {
                return false;
            }

            if (_playerSkill.FindSkillType(skillId) == SkillCategory.Command)
            {
                return TryExecuteCommandSkill(_playerSkill.FindSkillIndex(skillId));
            }

            return CastActiveSkillAtOnce(skillId);
        }

        /// <summary>
        /// Runs a command skill unless the hero is casting, using an active skill or dead; commands
        /// not allowed in combat are also refused while waiting to attack or attacking. Commands
        /// marked to interrupt stop auto-attack before they run, and unknown command types return
        /// false.
        /// </summary>
        public bool TryExecuteCommandSkill(CommandSkill command)
        {
            if (command == null)
            {
                return false;
            }

            if (CtrlAnimState == ControlAnimationState.Cast ||
                CtrlAnimState == ControlAnimationState.ActiveSkill ||
                CtrlAnimState == ControlAnimationState.Death)
            {
                return false;
            }

            if (!command.canUseInCombat &&
                (CtrlAnimState == ControlAnimationState.WaitAttack ||
                 CtrlAnimState == ControlAnimationState.Attack))
            {
                return false;
            }

            if (command.interruptAutoAttack)
            {
                InterruptAutoAttack();
            }

            return command.commandType switch
            {
                PlayerCommandType.Attack => TryExecuteAttackCommand(),
                PlayerCommandType.PickUp => TryExecutePickUpCommand(),
                PlayerCommandType.NextTarget => TryExecuteNextTargetCommand(),
                PlayerCommandType.PartyInvite => TryExecutePartyInviteCommand(),
                PlayerCommandType.PartyLeave => TryExecutePartyLeaveCommand(),
                PlayerCommandType.PartyKick => TryExecutePartyKickCommand(),
                PlayerCommandType.PartyTransferLeader => TryExecutePartyTransferLeaderCommand(),
                PlayerCommandType.PlayerTradeSell => TryOpenPlayerTradeSetup(PlayerTradeMode.Sell),
                PlayerCommandType.PlayerTradeBuy => TryOpenPlayerTradeSetup(PlayerTradeMode.Buy),
                _ => false
            };
        }

        /// <summary>
        /// Opens the sell or buy shop setup popup. When the local store is already open it instead
        /// asks the trade service to edit that store and returns that request's result.
        /// </summary>
        private bool TryOpenPlayerTradeSetup(PlayerTradeMode mode)
        {
            if (WindowsManager == null ||
                PlayerTradeService.Current == null ||
                mode is not (PlayerTradeMode.Sell or PlayerTradeMode.Buy))
            {
                return false;
            }
            if (PlayerTradeService.IsLocalStoreOpen)
            {
                return PlayerTradeService.Current.RequestEditStore();
            }

            switch (mode)
            {
                case PlayerTradeMode.Sell:
                    WindowsManager.OpenCustom<UI.Popups.PopupPlayerTradeSellShop>(
                        false, popup => popup.InitializePlayerTrade());
                    break;
                case PlayerTradeMode.Buy:
                    WindowsManager.OpenCustom<UI.Popups.PopupPlayerTradeBuyShop>(
                        false, popup => popup.InitializePlayerTrade());
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Handler for PlayerTradeService.OnStoreEditReceived, subscribed in Awake on non-server
        /// runtimes. Only the owner opens the editor, a revision of 0 or missing entries are
        /// ignored, and a mode other than sell or buy opens nothing.
        /// </summary>
        private void OpenPlayerTradeEditor(PlayerTradeListing listing)
        {
            if (WindowsManager == null ||
                _heroIdentity == null ||
                !_heroIdentity.isOwner ||
                listing.Revision == 0 ||
                listing.Entries == null)
            {
                return;
            }

            switch ((PlayerTradeMode)listing.Mode)
            {
                case PlayerTradeMode.Sell:
                    WindowsManager.OpenCustom<UI.Popups.PopupPlayerTradeSellShop>(
                        false,
                        popup => popup.InitializeTradeEdit(listing));
                    break;
                case PlayerTradeMode.Buy:
                    WindowsManager.OpenCustom<UI.Popups.PopupPlayerTradeBuyShop>(
                        false,
                        popup => popup.InitializeTradeEdit(listing));
                    break;
            }
        }

        /// <summary>
        /// Invites the selected player to a party; the trace lines log the hero's PartyId under the
        /// label selectedId.
        /// </summary>
        private bool TryExecutePartyInviteCommand()
        {
            if (!TryGetSelectedPartyPlayer(out var targetPlayer))
            {
                LogPartyInviteTrace($"reject=no_live_target selectedId={_heroIdentity?.PartyId ?? 0}");
                return false;
            }

            LogPartyInviteTrace(
                $"request target={targetPlayer.id} selectedId={_heroIdentity?.PartyId ?? 0} " +
                $"hasService={PartyService.Current != null}");
            return PartyService.Current != null && PartyService.Current.RequestInvite(targetPlayer);
        }

        /// <summary>
        /// Because of the Conditional attributes, calls to this method, including building their
        /// interpolated strings, are removed from builds that define neither UNITY_EDITOR nor
        /// DEVELOPMENT_BUILD.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        [System.Diagnostics.Conditional("DEVELOPMENT_BUILD")]
        private static void LogPartyInviteTrace(string message)
        {
            Debug.Log($"[PartyInviteTrace] {message}");
        }

        /// <summary>
        /// Leaving is only requested when the client snapshot shows membership in a party (non-zero
        /// PartyId).
        /// </summary>
        private static bool TryExecutePartyLeaveCommand()
        {
            return PartyService.ClientSnapshot.PartyId != 0 && PartyService.Current != null && PartyService.Current.RequestLeave();
        }

        private bool TryExecutePartyKickCommand()
        {
            return TryGetSelectedPartyPlayer(out var targetPlayer) && PartyService.Current != null && PartyService.Current.RequestKick(targetPlayer);
        }

        private bool TryExecutePartyTransferLeaderCommand()
        {
            return TryGetSelectedPartyPlayer(out var targetPlayer) && PartyService.Current != null && PartyService.Current.RequestTransferLeader(targetPlayer);
        }

        /// <summary>
        /// Prefers the last selection when it is a valid hero, otherwise the current target.
        /// Rejects non-hero targets, this hero itself and heroes with no owning player id.
        /// </summary>
        private bool TryGetSelectedPartyPlayer(out PlayerID player)
        {
            player = default;
            var selectedTarget = lastTarget != null && lastTarget.IsValid && lastTarget.HeroIdentity != null ? lastTarget : target;
            if (selectedTarget == null || !selectedTarget.IsValid || selectedTarget.HeroIdentity == null ||
                selectedTarget.HeroIdentity == _heroIdentity || !selectedTarget.HeroIdentity.owner.HasValue)
            {
                return false;
            }

            player = selectedTarget.HeroIdentity.owner.Value;
            return true;
        }

        /// <summary>
        /// Index-based overload used by UseSkillOrCommand and CastActiveSkillAtOnce; it delegates
        /// to PlayerSkill rather than to the CommandSkill overload above.
        /// </summary>
        private bool TryExecuteCommandSkill(int indexSkill)
        {
            return _playerSkill != null && _playerSkill.TryExecuteCommandSkill(indexSkill);
        }

        /// <summary>
        /// Starts basic attacks on the current target, falling back to a still-valid last
        /// selection. Player targets must pass CanAttackPlayerTarget. Any pending skill and walk
        /// target are dropped, and the hero either waits to attack (inside attack range) or walks
        /// toward the target.
        /// </summary>
        private bool TryExecuteAttackCommand()
        {
            if (_playerStatus == null)
            {
                return false;
            }

            if (target == null && lastTarget != null && lastTarget.IsValid)
            {
                target = lastTarget;
            }

            if (target == null || !target.IsValid)
            {
                return false;
            }

            if (target.HeroIdentity != null && !CanAttackPlayerTarget(target.HeroIdentity))
            {
                return false;
            }

            targetMoveTo = null;
            _suppressTargetAutoAttack = false;
            UseSkill = false;
            UseFreeSkill = false;
            SkillRange = 0;
            SetMoveRotationTowards(target.TargetPosition);

            var distance = GetCombatTargetDistance(target);
            // Example: attack range 2 and combat distance 1.5 gives WaitAttack; a distance of 3
            // gives Move, and HandleTargetInteraction takes over each frame from there.
            CtrlAnimState = distance <= _playerStatus.statusCal.atkRange
                ? ControlAnimationState.WaitAttack
                : ControlAnimationState.Move;
            return true;
        }

        /// <summary>
        /// Selects the nearest other living enemy without attacking it. The search radius is at
        /// least 5 units: an attack range of 2 searches 5, a range of 8 searches 8. When nothing is
        /// found the selection is cleared and the command still reports success.
        /// </summary>
        private bool TryExecuteNextTargetCommand()
        {
            if (_playerStatus == null)
            {
                return false;
            }

            var searchDistance = Mathf.Max(CommandNextTargetMinSearchDistance, _playerStatus.statusCal.atkRange);
            if (!TryFindNextEnemyTarget(searchDistance, out var nextTarget))
            {
                ClearSelectedTarget();
                return true;
            }

            ClearSelectedEnemyName();
            target = null;
            targetMoveTo = null;
            _isCommandPickupMovePending = false;
            // The new enemy is only selected; auto-attack stays suppressed until the player
            // attacks explicitly.
            _suppressTargetAutoAttack = true;
            UseSkill = false;
            UseFreeSkill = false;
            SkillRange = 0;
            SetSelectedTarget(nextTarget);
            HighlightSelectedEnemyName(nextTarget);
            UpdateEnemyHpBar();
            return true;
        }

        /// <summary>
        /// Scans active enemy colliders around the hero and keeps the closest valid, living enemy
        /// by flat distance, skipping the enemy already selected; the overlap sphere may include
        /// colliders whose target position lies outside the radius, so distance is checked again.
        /// </summary>
        private bool TryFindNextEnemyTarget(float maxDistance, out Target nextTarget)
        {
            nextTarget = null;
            var enemyLayerMask = 1 << _layerActiveEnemy;
            var hitCount = Physics.OverlapSphereNonAlloc(
                transform.position,
                maxDistance,
                CommandTargetOverlapBuffer,
                enemyLayerMask,
                QueryTriggerInteraction.Collide);

            var closestDistance = float.MaxValue;
            var currentEnemyController = lastTarget != null && lastTarget.IsValid
                ? lastTarget.EnemyController
                : null;
            for (var i = 0; i < hitCount; i++)
            {
                var collider = CommandTargetOverlapBuffer[i];
                // Each slot is cleared as it is read so the static buffer keeps no references to
                // scene objects between calls.
                CommandTargetOverlapBuffer[i] = null;
                if (collider == null)
                {
                    continue;
                }

                var candidate = new Target(collider.gameObject);
                if (!candidate.IsValid || candidate.EnemyController == null || IsCombatTargetDead(candidate))
                {
                    continue;
                }

                var distance = GetFlatDistanceTo(candidate.TargetPosition);
                if (distance > maxDistance || (currentEnemyController != null && candidate.EnemyController == currentEnemyController))
                {
                    continue;
                }

                // Strictly nearer wins, so on equal distances the first collider in the buffer is
                // kept.
                if (distance >= closestDistance)
                {
                    continue;
                }

                closestDistance = distance;
                nextTarget = candidate;
            }

            return nextTarget != null;
        }

        /// <summary>
        /// Finds the nearest spawned item within 5 units. Within 1 unit the pickup is requested at
        /// once; otherwise the hero walks to it with the command-pickup flag set, and
        /// InteractObject requests the pickup on arrival.
        /// </summary>
        private bool TryExecutePickUpCommand()
        {
            if (!TryFindNearestPickupItem(CommandPickupSearchDistance, out var itemObject))
            {
                return false;
            }

            var distance = GetFlatDistanceTo(itemObject.transform.position);
            if (distance <= CommandPickupCollectDistance)
            {
                return TryRequestPickup(itemObject);
            }

            // The combat target is dropped so HandleTargetNonInteraction drives the walk to the
            // item.
            target = null;
            targetMoveTo = new Target(itemObject);
            _isCommandPickupMovePending = true;
            SetMoveRotationTowards(targetMoveTo.TargetPosition);
            UseSkill = false;
            UseFreeSkill = false;
            CtrlAnimState = ControlAnimationState.Move;
            return true;
        }

        /// <summary>
        /// Same nearest-by-flat-distance search as for enemies, over the item layer; colliders are
        /// resolved to their parent ItemObj, and items that are not network-spawned are skipped.
        /// </summary>
        private bool TryFindNearestPickupItem(float maxDistance, out GameObject itemObject)
        {
            itemObject = null;
            var itemLayerMask = 1 << _layerActiveItem;
            var hitCount = Physics.OverlapSphereNonAlloc(
                transform.position,
                maxDistance,
                CommandPickupOverlapBuffer,
                itemLayerMask,
                QueryTriggerInteraction.Collide);

            var closestDistance = float.MaxValue;
            ItemObj bestItemObj = null;
            for (var i = 0; i < hitCount; i++)
            {
                var collider = CommandPickupOverlapBuffer[i];
                CommandPickupOverlapBuffer[i] = null;
                if (collider == null)
                {
                    continue;
                }

                var itemObj = collider.GetComponentInParent<ItemObj>();
                if (itemObj == null || !itemObj.isSpawned)
                {
                    continue;
                }

                var distance = GetFlatDistanceTo(itemObj.transform.position);
                if (distance > maxDistance || distance >= closestDistance)
                {
                    continue;
                }

                closestDistance = distance;
                bestItemObj = itemObj;
            }

            if (bestItemObj == null)
            {
                return false;
            }

            itemObject = bestItemObj.gameObject;
            return true;
        }

        /// <summary>
        /// Starts one pickup request at a time. While a request is pending it reports true without
        /// sending, so callers stop their own fallback. It falls back to GameManager.I when no
        /// GameManager sits on this object, and returns false when there is no pickup service or
        /// item.
        /// </summary>
        private bool TryRequestPickup(GameObject itemObject)
        {
            if (_isPickupRequestPending)
            {
                return true;
            }

            var gameManager = _gameManager != null ? _gameManager : GameManager.I;
            var itemObj = itemObject != null ? itemObject.GetComponentInParent<ItemObj>() : null;
            var requestDistance = itemObj != null
                ? GetFlatDistanceTo(itemObj.transform.position)
                : -1f;
            Debug.Log($"[PICKUP CLIENT] TryRequestPickup. itemObject={(itemObject != null ? itemObject.name : "null")} itemObj={(itemObj != null ? itemObj.name : "null")} itemId={(itemObj != null ? itemObj.ItemID : 0)} distance={requestDistance:0.###} maxDistance={CommandPickupCollectDistance:0.###} hasGameManager={gameManager != null} hasPickupService={gameManager?.PickupService != null}");
            if (gameManager?.PickupService == null || itemObject == null)
            {
                Debug.LogWarning($"[PICKUP CLIENT] TryRequestPickup aborted before service request. itemObjectNull={itemObject == null} gameManagerNull={gameManager == null} pickupServiceNull={gameManager?.PickupService == null}");
                return false;
            }

            // Movement stops and the walk target is remembered so CompletePickupInteractionAsync
            // can tell whether the player clicked elsewhere while waiting.
            _isPickupRequestPending = true;
            _pickupInteractionTarget = targetMoveTo;
            _isCommandPickupMovePending = false;
            _moveSpeed = 0f;
            CtrlAnimState = ControlAnimationState.Idle;
            CompletePickupInteractionAsync(gameManager.PickupService, itemObject).Forget();
            return true;
        }

        /// <summary>
        /// Awaits the pickup service, then clears the pending flag in finally, which also runs on
        /// cancellation. The hero is reset to Idle and the walk target cleared only if the
        /// component still exists and is active, and the walk target, combat target and Idle state
        /// are all unchanged since the request started.
        /// </summary>
        private async UniTask CompletePickupInteractionAsync(ItemPickupService service, GameObject itemObject)
        {
            var interactionTarget = _pickupInteractionTarget;
            var combatTarget = target;

            try
            {
                await service.RequestPickupAsync(
                    itemObject,
                    transform,
                    CommandPickupCollectDistance,
                    this.GetCancellationTokenOnDestroy());
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                _isPickupRequestPending = false;
                _pickupInteractionTarget = null;
                if (this != null &&
                    isActiveAndEnabled &&
                    targetMoveTo == interactionTarget &&
                    target == combatTarget &&
                    CtrlAnimState == ControlAnimationState.Idle)
                {
                    ResetState();
                    targetMoveTo = null;
                }
            }
        }

        /// <summary>
        /// Items need closer contact (0.75 units) than NPCs and other interactables (2 units)
        /// before InteractObject runs.
        /// </summary>
        private float GetTargetMoveToInteractionDistance()
        {
            if (!IsTargetMoveToItem())
            {
                return 2f;
            }

            // Command-driven item pickup already stops within CommandPickupCollectDistance, so
            // the actual ground click can require closer contact before opening the pickup request.
            return ItemPickupInteractionDistance;
        }

        /// <summary>
        /// Only a walk started by the Pickup command completes here; a plain item click falls
        /// through to TryRequestPickup in InteractObject.
        /// </summary>
        private bool TryCompleteCommandPickupInteraction()
        {
            if (!_isCommandPickupMovePending || !IsTargetMoveToItem())
            {
                return false;
            }

            return TryRequestPickup(targetMoveTo.TargetObject);
        }

        private bool IsTargetMoveToItem()
        {
            return targetMoveTo != null && targetMoveTo.IsValid && targetMoveTo.TargetObject.CompareTag("Item");
        }

        /// <summary>
        /// Horizontal distance only: both points are flattened to y = 0, so height differences on
        /// slopes do not count.
        /// </summary>
        private float GetFlatDistanceTo(Vector3 worldPosition)
        {
            var from = new Vector3(transform.position.x, 0f, transform.position.z);
            var to = new Vector3(worldPosition.x, 0f, worldPosition.z);
            return Vector3.Distance(from, to);
        }

        /// <summary>
        /// Directions shorter than 0.01 units are ignored so LookRotation is never given a
        /// near-zero vector.
        /// </summary>
        private void SetMoveRotationTowards(Vector3 worldPosition)
        {
            var direction = worldPosition - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude <= 0.0001f)
            {
                return;
            }

            targetRotation = Quaternion.LookRotation(direction);
        }

        /// <summary>
        /// Moves the hero directly, snaps the camera, stops any move so the old destination is not
        /// resumed, and reports the new position.
        /// </summary>
        public void TeleportPlayer(Vector3 teleport)
        {
            transform.position = teleport;
            WowCamera.SnapToTarget();
            ResetMovementAfterAuthoritativePosition();
            OnChangePlayerPosition?.Invoke(transform.position);
        }

        /// <summary>
        /// Stops movement after the position was set from outside and aligns the desired rotation
        /// with the current one so ClickToMove does not turn the hero back.
        /// </summary>
        public void ResetMovementAfterAuthoritativePosition()
        {
            ResetMove();
            targetRotation = transform.rotation;
            if (CtrlAnimState == ControlAnimationState.Move)
            {
                CtrlAnimState = ControlAnimationState.Idle;
            }
        }

        /// <summary>
        /// Set when a free-target skill has locked its ground position in FreePosSkill; ClickToMove
        /// only runs the free-skill branch while it is set.
        /// </summary>
        private bool _getSkillTarget;

        public bool UseSkill { get; set; }

        public Texture2D HeroImage;

        public ControlAnimationState CtrlAnimState
        {
            get => _ctrlAnimState;
            set => _ctrlAnimState = value;
        }

        [HideInInspector] public GameObject DeadSpawnPoint;
        public Vector3 FreePosSkill;
        /// <summary>
        /// Id of the skill being cast or approached; 0 means none.
        /// </summary>
        [HideInInspector] public int castid;
        [HideInInspector] public float SkillRange;
        [HideInInspector] public int typeAttack;
        [HideInInspector] public int typeTakeAttack;

        public bool AutoAttack;

        public bool UseFreeSkill;
        [Inject] private IChatRecipientSelection ChatRecipientSelection { get; set; }

        /// <summary>
        /// Per-frame movement driver. While the local store is open the hero is held idle; a dead
        /// selection is cleared and ends the frame; otherwise the free-skill, target or point-move
        /// logic sets _moveSpeed and the state, clicks are processed, and the CharacterController
        /// is moved with gravity.
        /// </summary>
        private void ClickToMove()
        {
            if (PlayerTradeService.IsLocalStoreOpen)
            {
                if (Time.unscaledTime >= _nextBlockedStoreClickLogAt && IsMovementInputStarted())
                {
                    // Throttles the blocked-click log to once every 2 seconds of unscaled time.
                    _nextBlockedStoreClickLogAt = Time.unscaledTime + BlockedStoreClickLogInterval;
                    Debug.Log("[TRADE_CLIENT] stage=click.blocked reason=local_store_open");
                }
                ResetMove();
                CtrlAnimState = ControlAnimationState.Idle;
                return;
            }

            if (ResolveDeadCombatTargets())
            {
                return;
            }

            if (CtrlAnimState == ControlAnimationState.Cast || CtrlAnimState == ControlAnimationState.ActiveSkill)
            {
                if (IsMovementInputStarted())
                {
                    // A new click during a cast can break a bottle cast so the hero can walk away;
                    // other casts are left running.
                    TryCancelBottleCastForMovement();
                }
            }

            if (UseFreeSkill && UseSkill && _getSkillTarget)
            {
                HandleSkillUsage(); // Skill သုံးနေချိန် Handle လုပ်ဖို့
            }
            else
            {
                if (lastTarget != null && lastTarget.IsValid && lastTarget.HeroIdentity != null)
                {
                    EnemyHP.Instance?.GetHpPlayerTarget(lastTarget.HeroIdentity);
                }

                if (target != null && target.IsValid)
                {
                    HandleTargetInteraction();
                }
                else if (target == null)
                {
                    HandleTargetNonInteraction();
                }
            }

            _destinationDistance = GetDistance(_destinationPosition, transform.position);

            HandleMouseClick();

            if (Input.GetMouseButtonUp(0) && _isMoved)
            {
                if (CtrlAnimState != ControlAnimationState.ActiveSkill &&
                    CtrlAnimState != ControlAnimationState.Attack &&
                    CtrlAnimState != ControlAnimationState.Move)
                {
                    CtrlAnimState = ControlAnimationState.Idle;
                }

                _moveSpeed = 0;
            }

            if (CtrlAnimState == ControlAnimationState.Move)
            {
                // A squared length near 0 means targetRotation still holds default(Quaternion),
                // which is all zeros; the current rotation is used instead of lerping toward it.
                if (targetRotation.x * targetRotation.x + targetRotation.y * targetRotation.y +
                    targetRotation.z * targetRotation.z + targetRotation.w * targetRotation.w >
                    0.0001f)
                {
                    transform.rotation =
                        Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 25.0f);
                }
                else
                {
                    targetRotation = transform.rotation;
                }

                // The forward velocity is only rebuilt while grounded; in the air the previous
                // velocity is kept and gravity below keeps adding.
                if (controller.isGrounded)
                {
                    _movedir = Vector3.zero;
                    _movedir = transform.TransformDirection(Vector3.forward * _moveSpeed);
                }

                UpdateStuckMovementGuard();
            }
            else
            {
                ResetStuckMovementGuard();
                // Outside Move the velocity eases toward zero instead of stopping in one frame.
                _movedir = Vector3.Lerp(_movedir, Vector3.zero, Time.deltaTime * 10);
            }

            // Gravity of 20 units per second squared accumulates in _movedir.y; while grounded and
            // moving, the rebuild above starts the fall speed again from zero each frame.
            _movedir.y -= 20.0f * Time.deltaTime;
            controller.Move(_movedir * Time.deltaTime);
        }

        /// <summary>
        /// Free-target skill approach: inside SkillRange of FreePosSkill the cast starts and the
        /// locked position is consumed; beyond it the hero walks toward the point. A distance
        /// exactly equal to SkillRange matches neither branch and leaves the state unchanged for
        /// that frame.
        /// </summary>
        private void HandleSkillUsage()
        {
            _destinationDistance = GetDistance(FreePosSkill, transform.position);
            if (_destinationDistance < SkillRange)
            {
                // The comparison with 0 checks the enum's default value alongside Move; casting is
                // only started from those states.
                if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
                {
                    CtrlAnimState = ControlAnimationState.Cast;
                    _playerSkill.canCast = true;
                    _getSkillTarget = false;
                }

                LookAtTarget(FreePosSkill).Forget();
                _moveSpeed = 0;
            }
            else if (_destinationDistance > SkillRange)
            {
                if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
                {
                    CtrlAnimState = ControlAnimationState.Move;
                }

                SetMoveRotationTowards(FreePosSkill);
                _moveSpeed = _playerStatus.statusCal.movespd;
            }
        }

        /// <summary>
        /// Approach-and-engage logic for the current target. A player target that may not be
        /// attacked halts the hero; suppressed auto-attack without a skill also halts it. Otherwise
        /// the hero closes to attack range for basic attacks or to SkillRange for the pending
        /// skill, then waits to attack or starts the cast (or asks the server first).
        /// </summary>
        private void HandleTargetInteraction()
        {
            if (IsPlayerTargetSelected() && !CanAttackPlayerTarget(target?.HeroIdentity))
            {
                if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == ControlAnimationState.WaitAttack)
                {
                    CtrlAnimState = ControlAnimationState.Idle;
                }

                _moveSpeed = 0;
                return;
            }

            _destinationDistance = GetCombatTargetDistance(target); // Target နှင့် ယခုရှိနေသော တည်နေရာ၏ ကွာဟချက်ယူရန် 
            if (!UseSkill && _suppressTargetAutoAttack)
            {
                if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == ControlAnimationState.WaitAttack)
                {
                    CtrlAnimState = ControlAnimationState.Idle;
                }

                _moveSpeed = 0;
                return;
            }

            if (!UseSkill) // Skill မသုံးတဲ့အနေအရား
            {
                if (_destinationDistance <= _playerStatus.statusCal.atkRange) // ကွာဟချက် Atklength ထက်နည်းလျှင်
                {
                    if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
                    {
                        CtrlAnimState = ControlAnimationState.WaitAttack; // WairForAttack 
                    }

                    _moveSpeed = 0;
                    LookAtTarget(target.TargetPosition)
                        .Forget();
                }
                else if (_destinationDistance > _playerStatus.statusCal.atkRange) // ကွာဟချက် Atklength ထက်များလျှင်
                {
                    SetMoveRotationTowards(target.TargetPosition);
                    LookAtTarget(target.TargetPosition).Forget();

                    if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0 ||
                        CtrlAnimState == ControlAnimationState.WaitAttack)
                    {
                        CtrlAnimState = ControlAnimationState.Move;
                    }


                    _moveSpeed = _playerStatus.statusCal.movespd; //movespeed ရွှေ့မယ်
                }
            }
            else // Skill အသုံးပေးရန်
            {
                if (_destinationDistance <= SkillRange)
                {
                    if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
                    {
                        // While a server verdict is pending the hero just stands in range; the
                        // cast starts from HandleEnemySkillIntentResolved.
                        if (_isAwaitingServerSkillApproval)
                        {
                            _moveSpeed = 0;
                            return;
                        }

                        // When the skill needs server approval the hero stays Idle and waits; when
                        // it does not, the cast starts locally.
                        if (TryRequestPendingEnemySkillServerApproval())
                        {
                            CtrlAnimState = ControlAnimationState.Idle;
                        }
                        else
                        {
                            CtrlAnimState = ControlAnimationState.Cast;
                            _playerSkill.canCast = true;
                        }
                    }

                    LookAtTarget(target.TargetPosition).Forget();
                    _moveSpeed = 0;
                }
                else if (_destinationDistance > SkillRange)
                {
                    SetMoveRotationTowards(target.TargetPosition);
                    LookAtTarget(target.TargetPosition).Forget();

                    if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0 ||
                        CtrlAnimState == ControlAnimationState.WaitAttack)
                    {
                        CtrlAnimState = ControlAnimationState.Move;
                    }

                    _moveSpeed = _playerStatus.statusCal.movespd;
                }
            }
        }

        /// <summary>
        /// Movement when there is no combat target: walk to the interaction target and interact on
        /// arrival, or walk to the clicked ground point and stop within 0.5 units.
        /// </summary>
        private void HandleTargetNonInteraction()
        {
            // Nothing runs while the pickup request for this same walk target is outstanding, so
            // the item is not requested twice.
            if (_isPickupRequestPending && targetMoveTo == _pickupInteractionTarget)
            {
                return;
            }

            if (targetMoveTo != null)
            {
                var interactingWithItem = IsTargetMoveToItem();
                // Items use flat distance to their position; other interactables use the Target
                // helper's own distance.
                _destinationDistance = interactingWithItem
                    ? GetFlatDistanceTo(targetMoveTo.TargetPosition)
                    : thisTagret.GetDistanceTo(targetMoveTo);
                var targetMoveToInteractionDistance = GetTargetMoveToInteractionDistance();
                if (_destinationDistance <= targetMoveToInteractionDistance)
                {
                    if (interactingWithItem && _isPickupRequestPending)
                    {
                        return;
                    }

                    if (interactingWithItem)
                    {
                        Debug.Log($"[PICKUP CLIENT] Item interaction distance reached. target={targetMoveTo.TargetObject.name} distance={_destinationDistance:0.###} interactionDistance={targetMoveToInteractionDistance:0.###} heroPosition={transform.position} targetPosition={targetMoveTo.TargetPosition}");
                    }

                    if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
                    {
                        CtrlAnimState = ControlAnimationState.Idle;
                    }

                    _moveSpeed = 0;
                    InteractObject();
                }
                else if (_destinationDistance > targetMoveToInteractionDistance)
                {
                    SetMoveRotationTowards(targetMoveTo.TargetPosition);
                    LookAtTarget(targetMoveTo.TargetPosition).Forget();
                    CtrlAnimState = ControlAnimationState.Move;
                    _moveSpeed = _playerStatus.statusCal.movespd;
                }
            }
            else
            {
                _destinationDistance = GetDistance(_destinationPosition, transform.position);
                // A 0.5 unit dead zone around the destination; exactly 0.5 matches neither branch
                // and changes nothing that frame.
                if (_destinationDistance < 0.5f)
                {
                    if (CtrlAnimState == ControlAnimationState.Move)
                    {
                        CtrlAnimState = ControlAnimationState.Idle;
                    }

                    _moveSpeed = 0;
                }
                else if (_destinationDistance > 0.5f)
                {
                    // Only a hero in the default state starts walking here; Move is normally set
                    // by the click or by SimulateMoveTo.
                    if (CtrlAnimState == 0)
                    {
                        CtrlAnimState = ControlAnimationState.Move;
                    }

                    _moveSpeed = GetArrivalMoveSpeed(_destinationDistance);
                }
            }
        }

        /// <summary>
        /// Slows the hero near the destination when SimulateMoveTo set a slowdown distance.
        /// Example: move speed 6, slowdown 4, minimum ratio 0.2, 1 unit left gives ratio 0.25,
        /// lerp(0.2, 1, 0.25) = 0.4, so speed 2.4; at 4 units or more the full 6 is used.
        /// </summary>
        private float GetArrivalMoveSpeed(float destinationDistance)
        {
            var moveSpeed = _playerStatus.statusCal.movespd;
            if (_arrivalSlowdownDistance <= 0)
            {
                return moveSpeed;
            }

            var arrivalRatio = Mathf.Clamp01(destinationDistance / _arrivalSlowdownDistance);
            var speedRatio = Mathf.Lerp(_arrivalMinSpeedRatio, 1f, arrivalRatio);
            return moveSpeed * speedRatio;
        }

        private float GetDistance(Vector3 a, Vector3 b)
        {
            var newA = new Vector3(a.x, 0, a.z);
            var newB = new Vector3(b.x, 0, b.z);
            return Vector3.Distance(newA, newB);
        }

        /// <summary>
        /// Mouse Click
        /// </summary>
        private void HandleMouseClick()
        {
            // Only a completed, valid left-click release reaches the raycast and effect steps.
            if (!IsValidClick())
            {
                return;
            }

            if (CtrlAnimState == ControlAnimationState.Cast || CtrlAnimState == ControlAnimationState.ActiveSkill)
            {
                // During a cast the click is ignored unless it could break a bottle cast.
                if (!TryCancelBottleCastForMovement())
                {
                    return;
                }
            }

            ProcessRaycast();
            ProcessClickEffect();
            // Notifies HeroMovie subscribers after every accepted move click.
            OnHeroMovie();
        }

        /// <summary>
        /// Breaks a consumable bottle cast so the hero can move. Escape scrolls are never
        /// interrupted this way, and castid must be non-zero and a defined BottleType value; any
        /// other cast returns false and keeps running.
        /// </summary>
        private bool TryCancelBottleCastForMovement()
        {
            if (PlayerSkill.PlayerSkill.IsEscapeScroll(castid))
            {
                return false;
            }

            if (!Enum.IsDefined(typeof(BottleType), castid) || castid == 0)
            {
                return false;
            }

            _playerSkill.CastBreakForMovement();
            ResetOldCast();
            castid = 0;
            SkillRange = 0;
            CtrlAnimState = ControlAnimationState.Idle;
            return true;
        }

        /// <summary>
        /// True on the frame the left button goes down outside the UI while the camera is not being
        /// dragged.
        /// </summary>
        private static bool IsMovementInputStarted()
        {
            return Input.GetMouseButtonDown(0) &&
                   !WowCamera.IsDraggingCamera &&
                   (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject());
        }

        /// <summary>
        /// Remembers whether the current press began over UI so its release is not treated as a
        /// world click, even if the pointer left the UI meanwhile.
        /// </summary>
        private void TrackPointerGestureStart()
        {
            if (Input.GetMouseButtonDown(0))
            {
                wasPointerOverUIOnTouchBegan = EventSystem.current != null &&
                                               EventSystem.current.IsPointerOverGameObject();
            }
        }

        /// <summary>
        /// A world click must happen in the scene named "GameScene", outside pinch zoom and camera
        /// drag, on left-button release, with neither the press nor the release over UI, and not at
        /// the end of a touch drag (_isMoved false).
        /// </summary>
        private bool IsValidClick()
        {
            if (SceneManager.GetActiveScene().name != "GameScene")
            {
                return false;
            }

            if (_isZoom)
            {
                return false;
            }

            if (WowCamera.IsDraggingCamera)
            {
                return false;
            }

            if (!Input.GetMouseButtonUp(0))
            {
                return false;
            }

            var isCurrentlyPointerOverUI = EventSystem.current != null &&
                                           EventSystem.current.IsPointerOverGameObject();

            return !wasPointerOverUIOnTouchBegan &&
                   !isCurrentlyPointerOverUI &&
                   _isMoved;
        }

        /// <summary>
        /// Layers tried first by the click raycast, so players, enemies, items and NPCs win over
        /// ground geometry along the same ray.
        /// </summary>
        private int PriorityInteractionLayerMask =>
            (1 << _layerActivePlayer) |
            (1 << _layerActiveEnemy) |
            (1 << _layerActiveItem) |
            (1 << layerActiveNpc);

        /// <summary>
        /// Raycast Click ကိုပြုလုပ်မည်
        /// </summary>
        private void ProcessRaycast()
        {
            var hit = new RaycastHit();
            var mainCamera = UnityEngine.Camera.main;
            if (mainCamera == null)
            {
                return;
            }

            var ray = mainCamera.ScreenPointToRay(Input.mousePosition);
            if (!AutoAttack)
            {
                // Without auto-attack each click arms a single attack.
                _onceAttack = true;
            }

            if (!TryGetClickRaycast(ray, out hit))
            {
                return;
            }

            if (hit.collider == null)
            {
                return;
            }

            Debug.Log(
                $"[PLAYER CLICK] object={hit.collider.gameObject.name} collider={hit.collider.name} tag={hit.collider.tag} layer={LayerMask.LayerToName(hit.collider.gameObject.layer)} point={hit.point}");

            if (hit.collider.CompareTag("Player"))
            {
                ResetSkillIfNeeded();
                return;
            }

            // Skill ကို Free Target မလုပ်ရင် က Enemy ကိုမခွင့်ပြုချင်
            if (hit.collider.CompareTag("Enemy") && !UseFreeSkill)
            {
                ResetSkillIfNeeded();
                return;
            }

            // Raycast ဖြင့် တိုက်ရိုက်ပြုလုပ်မယ့်အရာမထူးခြားချင် Skill ပြန်စမယ်
            UpdateDestination(hit);
            // Order matters: on the first click nothing is locked yet, so the reset is a no-op and
            // the lock below stores the point; on a later click the reset clears UseFreeSkill
            // first, so the lock returns and that click cancels the free skill instead of
            // re-aiming it.
            ResetSkillIfNeeded();
            LockSkillIfNeeded();
        }

        /// <summary>
        /// Stores the clicked destination as the free-skill point once; further clicks do not move
        /// it while alreadyLockSkill is set.
        /// </summary>
        private void LockSkillIfNeeded()
        {
            if (!UseFreeSkill || alreadyLockSkill)
            {
                return;
            }

            FreePosSkill = _destinationPosition;
            _getSkillTarget = true;
            alreadyLockSkill = true;
        }

        /// <summary>
        /// Undoes a locked free-target skill and its cast state; does nothing when no position was
        /// locked.
        /// </summary>
        private void ResetSkillIfNeeded()
        {
            if (!alreadyLockSkill)
            {
                return;
            }

            _playerSkill.oneShotResetTarget = false;
            ResetOldCast();
            UseFreeSkill = false;
            UseSkill = false;
            _getSkillTarget = false;
            alreadyLockSkill = false;
        }

        /// <summary>
        /// The event fires with the position before moving. The destination keeps the hit's height,
        /// while the facing is computed from a point at the hero's height so the hero does not
        /// tilt.
        /// </summary>
        private void UpdateDestination(RaycastHit hit)
        {
            OnChangePlayerPosition?.Invoke(transform.position);
            var position = new Vector3(hit.point.x, transform.position.y, hit.point.z);
            _destinationPosition = hit.point;
            targetRotation = Quaternion.LookRotation(position - transform.position);
            ResetStuckMovementGuard();
        }

        /// <summary>
        /// Click Effect တွေကိုအလုပ်လုပ်မည်
        /// </summary>
        private void ProcessClickEffect()
        {
            var ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit clickEffectHit;
            if (!TryGetClickRaycast(ray, out clickEffectHit))
            {
                return;
            }

            var isInteractionHit = clickEffectHit.collider.CompareTag("Enemy") ||
                                   clickEffectHit.collider.CompareTag("Player") ||
                                   clickEffectHit.collider.CompareTag("Npc") ||
                                   clickEffectHit.collider.CompareTag("Item");
            var effectPoint = clickEffectHit.point;
            if (isInteractionHit)
            {
                var interactionPoint = GetClickEffectOrigin(clickEffectHit.collider);
                effectPoint = TryGetClickGroundPosition(interactionPoint, out var groundPoint)
                    ? groundPoint
                    : interactionPoint;
            }

            if (clickEffectHit.collider.CompareTag("Ground"))
            {
                // A ground click drops the combat target and forgets the last selection only if it
                // is more than 15 units away.
                ResetTarget(DISTANCE_TO_LOST_TARGET);
                targetMoveTo = null;
                SpawnMouseEffect(ClientSettings.Instance.MousefxNormal,
                    effectPoint + new Vector3(0, EnemySkillIntentRetryInterval, 0),
                    clickEffectHit.collider.transform.rotation);
                ClientSettings.Instance.SetMouseCursor(0);
            }
            else if (clickEffectHit.collider.CompareTag("Enemy"))
            {
                // The repeated-click attack is not allowed while already attacking.
                SelectEnemyTarget(clickEffectHit.collider.gameObject, CtrlAnimState != ControlAnimationState.Attack);

                SpawnMouseEffect(ClientSettings.Instance.MousefxAttack,
                    effectPoint, Quaternion.identity);
            }
            else if (clickEffectHit.collider.CompareTag("Player") &&
                     TryCreatePlayerCombatTarget(clickEffectHit.collider, out var playerTarget))
            {
                // An attackable player becomes a combat target; otherwise the player is only
                // selected, with the interact marker.
                SelectPlayerTarget(playerTarget, CanAttackPlayerTarget(playerTarget.HeroIdentity) && CtrlAnimState != ControlAnimationState.Attack);

                var fx = CanAttackPlayerTarget(playerTarget.HeroIdentity)
                    ? ClientSettings.Instance.MousefxAttack
                    : ClientSettings.Instance.MousefxInteract;
                SpawnMouseEffect(fx, effectPoint, Quaternion.identity);
            }
            else if (clickEffectHit.collider.CompareTag("Npc") || clickEffectHit.collider.CompareTag("Item"))
            {
                ResetTarget(DISTANCE_TO_LOST_TARGET);
                if (clickEffectHit.collider.CompareTag("Item"))
                {
                    var clickedItemObj = clickEffectHit.collider.GetComponentInParent<ItemObj>();
                    Debug.Log($"[PICKUP CLIENT] Item clicked. collider={clickEffectHit.collider.name} colliderObject={clickEffectHit.collider.gameObject.name} itemObj={(clickedItemObj != null ? clickedItemObj.name : "null")} itemId={(clickedItemObj != null ? clickedItemObj.ItemID : 0)} hitPoint={clickEffectHit.point} heroPosition={transform.position} targetObjectPosition={clickEffectHit.collider.transform.position}");
                }

                // During an attack the existing walk target is kept.
                targetMoveTo = CtrlAnimState != ControlAnimationState.Attack
                    ? new Target(clickEffectHit.collider.gameObject)
                    : targetMoveTo;

                SpawnMouseEffect(ClientSettings.Instance.MousefxInteract, effectPoint, Quaternion.identity);
                ClientSettings.Instance.SetMouseCursor(4);
            }
            else
            {
                SpawnMouseEffect(ClientSettings.Instance.MousefxNormal,
                    effectPoint + new Vector3(0, EnemySkillIntentRetryInterval, 0),
                    clickEffectHit.collider.transform.rotation);
                ClientSettings.Instance.SetMouseCursor(0);
            }
        }

        /// <summary>
        /// Does nothing while attacking. Otherwise clears the combat target and keeps the last
        /// selection unless it is farther than the given distance: with 15, a selection 20 units
        /// away is cleared and true is returned, one 10 units away stays and false is returned.
        /// </summary>
        private bool ResetTarget(float distance)
        {
            if (CtrlAnimState == ControlAnimationState.Attack)
            {
                return false;
            }

            _isCommandPickupMovePending = false;
            target = null;

            if (lastTarget == null || !lastTarget.IsValid)
            {
                return false;
            }

            var distanceToLastTarget = GetDistance(lastTarget.TargetPosition, transform.position);

            if (distanceToLastTarget > distance)
            {
                ClearSelectedEnemyName();
                SetSelectedTarget(null);
                return true;
            }

            return false;
        }

        private void SpawnMouseEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation,
            GameObject parent = null)
        {
            // The marker is lifted 0.02 units above the given point.
            var newFx = UnityProxy.Instantiate(effectPrefab,
                new Vector3(position.x, position.y + 0.02f, position.z), rotation);
            if (parent != null)
            {
                newFx.transform.parent = parent.transform;
            }
        }

        /// <summary>
        /// Two-pass click raycast: first only the priority interaction layers, then every default
        /// layer except the non-clickable ones, so an enemy or item along the ray is preferred even
        /// when ground lies in front of it.
        /// </summary>
        private bool TryGetClickRaycast(Ray ray, out RaycastHit hit)
        {
            if (Physics.Raycast(ray, out hit, ClientSettings.Instance.MaxDistanceForRayCast,
                    PriorityInteractionLayerMask))
            {
                return true;
            }

            return Physics.Raycast(ray, out hit, ClientSettings.Instance.MaxDistanceForRayCast,
                Physics.DefaultRaycastLayers & ~NonClickableLayerMask);
        }

        /// <summary>
        /// Casts down from MaxDistanceForRayCast above the point over twice that length, ignoring
        /// interaction and non-clickable layers and triggers, and keeps the original x and z with
        /// the ground's height. Without a hit the input point is returned with false.
        /// </summary>
        private bool TryGetClickGroundPosition(Vector3 clickPosition, out Vector3 groundPosition)
        {
            var maxRayDistance = ClientSettings.Instance.MaxDistanceForRayCast;
            var rayOrigin = clickPosition + (Vector3.up * maxRayDistance);
            var groundMask = Physics.DefaultRaycastLayers & ~NonClickableLayerMask & ~PriorityInteractionLayerMask;
            if (Physics.Raycast(rayOrigin, Vector3.down, out var hit, maxRayDistance * 2f, groundMask,
                    QueryTriggerInteraction.Ignore))
            {
                groundPosition = new Vector3(clickPosition.x, hit.point.y, clickPosition.z);
                return true;
            }

            groundPosition = clickPosition;
            return false;
        }

        private static Vector3 GetClickEffectOrigin(Collider hitCollider)
        {
            if (hitCollider.CompareTag("Enemy"))
            {
                var enemyController = hitCollider.GetComponentInParent<EnemyController>();
                if (enemyController != null)
                {
                    return enemyController.transform.position;
                }
            }

            // Other tags, and enemies without an EnemyController parent, use the collider's own
            // transform.
            return hitCollider.transform.position;
        }

        /// <summary>
        /// Layers excluded from both click raycast passes and from the ground probe.
        /// </summary>
        private const int NonClickableLayerMask = 1 << 12 | 1 << 15;

        /// <summary>
        /// Builds a target from any collider under a HeroIdentity; this hero, heroes without status
        /// and heroes with HP at 0 or below are rejected.
        /// </summary>
        private bool TryCreatePlayerCombatTarget(Collider hitCollider, out Target playerTarget)
        {
            playerTarget = null;

            if (hitCollider == null)
            {
                return false;
            }

            var playerObject = hitCollider.GetComponentInParent<HeroIdentity>();
            if (playerObject == null)
            {
                return false;
            }

            if (playerObject == _heroIdentity)
            {
                return false;
            }

            var playerStatus = playerObject.PlayerStatus;
            if (playerStatus == null)
            {
                return false;
            }

            if (playerStatus.statusCal.hp <= 0)
            {
                return false;
            }

            playerTarget = new Target(playerObject.gameObject);
            return true;
        }

        /// <summary>
        /// Selects an enemy. A first click only selects it and suppresses auto-attack; clicking the
        /// already selected enemy again with allowAttackOnRepeatedClick starts attacking it.
        /// TargetLock and ProcessClickEffect can both call this on the same frame, so the second
        /// call on that frame only refreshes the name highlight.
        /// </summary>
        private void SelectEnemyTarget(GameObject enemyObject, bool allowAttackOnRepeatedClick)
        {
            if (!enemyObject)
            {
                return;
            }

            ClearSelectedChatRecipient();
            var nextTarget = new Target(enemyObject);
            var isSecondSelectionInSameFrame = _lastEnemySelectionFrame == Time.frameCount &&
                                               IsSameEnemyTarget(_lastEnemySelectionFrameTarget, nextTarget);
            // Computed before SetSelectedTarget below changes lastTarget, so it compares against
            // the selection from an earlier frame.
            var isRepeatedClick = !isSecondSelectionInSameFrame && IsSameEnemyTarget(lastTarget, nextTarget);

            if (isSecondSelectionInSameFrame)
            {
                HighlightSelectedEnemyName(nextTarget);
                return;
            }

            SetSelectedTarget(nextTarget);
            _lastEnemySelectionFrame = Time.frameCount;
            _lastEnemySelectionFrameTarget = nextTarget;
            HighlightSelectedEnemyName(nextTarget);
            _suppressTargetAutoAttack = true;
            UpdateEnemyHpBar();

            if (allowAttackOnRepeatedClick && isRepeatedClick)
            {
                _suppressTargetAutoAttack = false;
                target = nextTarget;
                targetMoveTo = null;
                _isCommandPickupMovePending = false;
                return;
            }

            // Switching to a different enemy drops the old combat target; selecting the same enemy
            // keeps an ongoing attack.
            if (!IsSameEnemyTarget(target, nextTarget))
            {
                target = null;
            }

            if (CtrlAnimState == ControlAnimationState.WaitAttack)
            {
                CtrlAnimState = ControlAnimationState.Idle;
            }

            // A hero already walking keeps its movement; otherwise attack latches, movement and
            // arrival slowdown are cleared.
            if (CtrlAnimState != ControlAnimationState.Move)
            {
                _onceAttack = false;
                _delayAttack = 0;
                ResetMove();
                ResetArrivalSlowdown();
            }
        }

        /// <summary>
        /// Both targets must be valid enemies. When either has a network identity, the identities
        /// decide; only when neither has one are the controllers compared.
        /// </summary>
        private static bool IsSameEnemyTarget(Target first, Target second)
        {
            if (first == null || !first.IsValid || first.EnemyController == null ||
                second == null || !second.IsValid || second.EnemyController == null)
            {
                return false;
            }

            if (first.EnemyIdentity != null || second.EnemyIdentity != null)
            {
                return first.EnemyIdentity != null && first.EnemyIdentity == second.EnemyIdentity;
            }

            return first.EnemyController == second.EnemyController;
        }

        /// <summary>
        /// Colors the name plate found under the enemy (inactive children included) and restores
        /// the previously highlighted one; re-selecting the same enemy just reapplies the color.
        /// </summary>
        private void HighlightSelectedEnemyName(Target enemyTarget)
        {
            if (enemyTarget == null || !enemyTarget.IsValid || enemyTarget.EnemyController == null)
            {
                ClearSelectedEnemyName();
                return;
            }

            var enemyName = enemyTarget.EnemyController.GetComponentInChildren<NpcName>(true);
            if (_selectedEnemyName == enemyName)
            {
                _selectedEnemyName?.ApplySelectionColor();
                return;
            }

            ClearSelectedEnemyName();
            _selectedEnemyName = enemyName;
            _selectedEnemyName?.ApplySelectionColor();
        }

        private void ClearSelectedEnemyName()
        {
            if (_selectedEnemyName == null)
            {
                return;
            }

            _selectedEnemyName.RestoreSelectionColor();
            _selectedEnemyName = null;
        }

        public void ClearTargetSelectionVisual()
        {
            ClearSelectedEnemyName();
        }

        /// <summary>
        /// Only the owning client or an offline game may clear the selection through this public
        /// call.
        /// </summary>
        public void ClearTarget()
        {
            if (!CanManageChatRecipientSelection())
            {
                return;
            }

            ClearSelectedTarget();
        }

        /// <summary>
        /// Full deselection: cancels any pending server skill request, clears chat recipient,
        /// highlight, target, selection, walk target and attack latches, stops movement and drops
        /// attack or move states to Idle. With delayPanelHide the HP bar fades out later instead of
        /// hiding at once.
        /// </summary>
        private void ClearSelectedTarget(bool delayPanelHide = false)
        {
            ClearPendingEnemySkillIntent(true);
            ClearSelectedChatRecipient();
            ClearSelectedEnemyName();
            target = null;
            SetSelectedTarget(null);
            targetMoveTo = null;
            _isCommandPickupMovePending = false;
            _suppressTargetAutoAttack = true;
            AutoAttack = false;
            _onceAttack = false;
            _delayAttack = 0;
            ResetMove();
            ResetArrivalSlowdown();

            if (CtrlAnimState == ControlAnimationState.WaitAttack ||
                CtrlAnimState == ControlAnimationState.Attack ||
                CtrlAnimState == ControlAnimationState.Move)
            {
                CtrlAnimState = ControlAnimationState.Idle;
            }

            if (delayPanelHide)
            {
                EnemyHP.Instance?.HideHPbarDelayed(3f, 0.35f);
            }
            else
            {
                EnemyHP.Instance?.ShowHPbar(false);
            }

            ClientSettings.Instance?.SetMouseCursor(0);
        }

        /// <summary>
        /// Selects a player. The owner also sets that player's name, or the controller name when
        /// empty, as chat recipient. A neutral selection asks the trade service for the player's
        /// listing when they run a store and clears any combat target; a combat selection makes the
        /// player the attack target.
        /// </summary>
        private void SelectPlayerTarget(Target playerTarget, bool asCombatTarget)
        {
            if (playerTarget == null || !playerTarget.IsValid || playerTarget.HeroIdentity == null)
            {
                return;
            }

            PvpClientTrace.Write(
                PvpClientTraceStage.Selection,
                _heroIdentity,
                playerTarget.HeroIdentity,
                asCombatTarget ? "combat_selected" : "neutral_selected",
                IsCtrlModeEnabled);
            if (CanManageChatRecipientSelection())
            {
                var playerName = playerTarget.HeroIdentity.PlayerName;
                if (string.IsNullOrWhiteSpace(playerName))
                {
                    playerName = playerTarget.HeroController?.Name;
                }
                ChatRecipientSelection?.Select(playerName);
            }

            ClearSelectedEnemyName();
            SetSelectedTarget(playerTarget);
            EnemyHP.Instance?.GetHpPlayerTarget(playerTarget.HeroIdentity);

            if (!asCombatTarget)
            {
                Debug.Log($"[TRADE_CLIENT] stage=target.player heroId={playerTarget.HeroIdentity.ServerHeroId} mode={playerTarget.HeroIdentity.TradeMode} hasService={PlayerTradeService.Current != null}");
                if (playerTarget.HeroIdentity.TradeMode != PlayerTradeMode.None &&
                    playerTarget.HeroIdentity.ServerHeroId > 0)
                {
                    PlayerTradeService.Current?.RequestListing(playerTarget.HeroIdentity.ServerHeroId);
                }

                target = null;
                targetMoveTo = null;
                _isCommandPickupMovePending = false;
                _suppressTargetAutoAttack = true;
                // Movement is left alone during an attack so the attack animation is not cut off.
                if (CtrlAnimState != ControlAnimationState.Attack)
                {
                    ResetMove();
                    ResetArrivalSlowdown();
                    if (CtrlAnimState == ControlAnimationState.Move)
                    {
                        CtrlAnimState = ControlAnimationState.Idle;
                    }
                }

                return;
            }

            target = playerTarget;
            targetMoveTo = null;
            _isCommandPickupMovePending = false;
            _suppressTargetAutoAttack = false;
        }

        /// <summary>
        /// Selects another party member's hero as a neutral target; fails for non-owners, for this
        /// hero's own player id and when no hero is registered for the id.
        /// </summary>
        public bool TrySelectPartyMember(PlayerID member)
        {
            if (_heroIdentity == null || !_heroIdentity.isOwner ||
                !_heroIdentity.owner.HasValue || member == _heroIdentity.owner.Value ||
                !PlayerIdentity<HeroIdentity>.TryGetPlayer(member, out var hero) || hero == null)
            {
                return false;
            }

            var selected = new Target(hero.gameObject);
            if (selected == null || !selected.IsValid || selected.HeroIdentity == null)
            {
                return false;
            }

            SelectPlayerTarget(selected, asCombatTarget: false);
            return true;
        }

        /// <summary>
        /// Adopts a party member's assist target without attacking: a living spawned enemy or
        /// another living spawned hero. Non-owners and unknown types return false.
        /// </summary>
        public bool TryApplyPartyAssistTarget(
            PartyAssistTargetType type,
            EnemyIdentity enemy,
            HeroIdentity hero)
        {
            if (_heroIdentity == null || !_heroIdentity.isOwner)
            {
                return false;
            }

            switch (type)
            {
                case PartyAssistTargetType.Enemy:
                    if (enemy != null && enemy.isSpawned && enemy.EnemyStatus != null &&
                        enemy.EnemyStatus.status.hp > 0)
                    {
                        SelectEnemyTarget(enemy.gameObject, false);
                        return true;
                    }

                    break;
                case PartyAssistTargetType.Hero:
                    if (hero != null && hero != _heroIdentity && hero.isSpawned &&
                        hero.PlayerStatus != null && hero.PlayerStatus.statusCal.hp > 0)
                    {
                        SelectPlayerTarget(new Target(hero.gameObject), false);
                        return true;
                    }

                    break;
            }

            return false;
        }

        public void RefreshPartyAssistTarget()
        {
            PublishPartyAssistTarget(lastTarget);
        }

        /// <summary>
        /// In this class the last selection is only written here, so every change is also published
        /// to the party as the assist target.
        /// </summary>
        private void SetSelectedTarget(Target selectedTarget)
        {
            lastTarget = selectedTarget;
            PublishPartyAssistTarget(selectedTarget);
        }

        /// <summary>
        /// Sent only from the owning hero and only when a party service exists; a null target
        /// publishes an empty assist target.
        /// </summary>
        private void PublishPartyAssistTarget(Target selectedTarget)
        {
            if (_heroIdentity == null || !_heroIdentity.isOwner || PartyService.Current == null)
            {
                return;
            }

            PartyService.Current.RequestUpdateAssistTarget(
                selectedTarget?.EnemyIdentity,
                selectedTarget?.HeroIdentity);
        }

        private bool IsPlayerTargetSelected()
        {
            return target != null && target.IsValid && target.HeroIdentity != null;
        }

        private bool CanManageChatRecipientSelection()
        {
            return NetworkManager.main == null || _heroIdentity == null || _heroIdentity.isOwner;
        }

        private void ClearSelectedChatRecipient()
        {
            if (CanManageChatRecipientSelection())
            {
                ChatRecipientSelection?.Clear();
            }
        }

        /// <summary>
        /// Per-frame selection on left-button release, run before ClickToMove. With no combat
        /// target the hit tag decides what is selected and the cursor; with a target the cursor is
        /// updated and enemies or players can be re-selected. Casting, UI presses and misses skip
        /// it.
        /// </summary>
        private void TargetLock()
        {
            if (CtrlAnimState == ControlAnimationState.Cast || CtrlAnimState == ControlAnimationState.ActiveSkill)
            {
                return;
            }

            if (!Input.GetMouseButtonUp(0))
            {
                return;
            }

            if (wasPointerOverUIOnTouchBegan || IsPointerOverUI())
            {
                return;
            }

            var ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);

            if (!TryGetClickRaycast(ray, out var hit))
            {
                return;
            }

            if (target == null)
            {
                HandleTargetSelection(hit);
            }
            else
            {
                HandleMouseCursor(hit);
                if (Input.GetMouseButtonUp(0))
                {
                    HandleTargetLock(hit);
                }
            }

            UpdateEnemyHpBar();
        }

        /// <summary>
        /// Returns true after clearing the whole selection when either the target or the last
        /// selection is a dead combatant, which ends ClickToMove for that frame.
        /// </summary>
        private bool ResolveDeadCombatTargets()
        {
            if (IsCombatTargetDead(target) || IsCombatTargetDead(lastTarget))
            {
                ClearSelectedTarget(delayPanelHide: true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enemies are judged by enemy HP, players by calculated HP; null or invalid targets and
        /// targets with neither status count as alive.
        /// </summary>
        private static bool IsCombatTargetDead(Target candidate)
        {
            if (candidate == null || !candidate.IsValid)
            {
                return false;
            }

            if (candidate.EnemyController?.enemyStatus != null)
            {
                return candidate.EnemyController.enemyStatus.status.hp <= 0;
            }

            return candidate.HeroIdentity?.PlayerStatus != null &&
                   candidate.HeroIdentity.PlayerStatus.statusCal.hp <= 0;
        }

        /// <summary>
        /// Tags not listed here change nothing.
        /// </summary>
        private void HandleTargetSelection(RaycastHit hit)
        {
            switch (hit.collider.tag)
            {
                case "Enemy":
                    SelectEnemyTarget(hit.collider.gameObject, true);
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(1);
                    }

                    break;
                case "Player":
                    if (TryCreatePlayerCombatTarget(hit.collider, out var player))
                    {
                        SelectPlayerTarget(player, CanAttackPlayerTarget(player.HeroIdentity));
                        if (!UseSkill)
                        {
                            ClientSettings.Instance.SetMouseCursor(CanAttackPlayerTarget(player.HeroIdentity) ? 1 : 4);
                        }
                    }

                    break;
                case "Ground":
                    ResetTarget(DISTANCE_TO_LOST_TARGET);
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(0);
                    }

                    break;
                case "Npc_Shop":
                    ResetTarget(DISTANCE_TO_LOST_TARGET);
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(4);
                    }

                    break;
                case "Item":
                    ResetTarget(DISTANCE_TO_LOST_TARGET);
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(5);
                    }

                    break;
            }
        }

        private void HandleMouseCursor(RaycastHit hit)
        {
            switch (hit.collider.tag)
            {
                case "Ground":
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(0);
                    }

                    break;
                case "Enemy":
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(1);
                    }

                    break;
                case "Player":
                    if (!UseSkill)
                    {
                        ClientSettings.Instance.SetMouseCursor(HasPvpAttackIntent ? 1 : 4);
                    }

                    break;
            }
        }

        private void HandleTargetLock(RaycastHit hit)
        {
            if (hit.collider.CompareTag("Enemy"))
            {
                SelectEnemyTarget(hit.collider.gameObject, true);
                return;
            }

            if (hit.collider.CompareTag("Player") && TryCreatePlayerCombatTarget(hit.collider, out var player))
            {
                SelectPlayerTarget(player, CanAttackPlayerTarget(player.HeroIdentity));
                return;
            }

            if (hit.collider.CompareTag("Ground"))
            {
                ResetTarget(DISTANCE_TO_LOST_TARGET);
            }
        }

        /// <summary>
        /// Shows the HP panel for the last selection: enemy HP when it is an enemy, player HP when
        /// it is a hero, otherwise the panel and the name highlight are cleared.
        /// </summary>
        private void UpdateEnemyHpBar()
        {
            var enemyHp = EnemyHP.Instance;
            if (enemyHp == null)
            {
                return;
            }

            if (lastTarget != null && lastTarget.IsValid && lastTarget.EnemyController != null)
            {
                var enemyStatus = lastTarget.EnemyController.enemyStatus;
                var enemyController = lastTarget.EnemyController;

                enemyHp.ShowHPbar(true);
                // If EnemyHP.Instance is no longer the object captured above after ShowHPbar, the
                // HP values are not pushed.
                if (EnemyHP.Instance != enemyHp)
                {
                    return;
                }

                if (enemyStatus != null && enemyController != null)
                {
                    enemyHp.GetHpTarget(enemyController, enemyStatus);
                }
            }
            else if (lastTarget != null && lastTarget.IsValid && lastTarget.HeroIdentity != null)
            {
                enemyHp.GetHpPlayerTarget(lastTarget.HeroIdentity);
            }
            else
            {
                ClearSelectedEnemyName();
                enemyHp.ShowHPbar(false);
            }
        }

        private bool _isMoving;

        /// <summary>
        /// Walks the hero to a point as if clicked and completes once the state returns to Idle,
        /// then waits settleDelayMs and can turn the hero toward the camera. Callers are serialized
        /// through _isMoving; destroying the hero cancels the waits, and any failure also clears
        /// _isMoving and the slowdown.
        /// </summary>
        public async UniTask SimulateMoveTo(Vector3 point, bool isRotateToCamera = true, int settleDelayMs = 800,
            float arrivalSlowdownDistance = 0f, float arrivalMinSpeedRatio = 0.2f)
        {
            if (this == null)
            {
                return;
            }

            var token = this.GetCancellationTokenOnDestroy();

            try
            {
                // 1. ရွေ့နေပြီလား စစ်
                if (_isMoving)
                {
                    await UniTask.WaitUntil(() => !_isMoving, PlayerLoopTiming.Update, token);
                }

                if (this == null || !gameObject)
                {
                    return;
                }

                // 2. ရွေ့မယ်လို့ မှတ်
                _isMoving = true;

                // 3. Target ကိုရှင်း၊ ရွေ့မယ်
                ResetTarget(DISTANCE_TO_LOST_TARGET);
                targetMoveTo = null;

                var temPos = new Vector3(point.x, transform.position.y, point.z);
                _destinationPosition = point;
                // A negative slowdown distance becomes 0 (no slowdown) and the minimum ratio is
                // clamped to 0..1.
                _arrivalSlowdownDistance = Mathf.Max(0f, arrivalSlowdownDistance);
                _arrivalMinSpeedRatio = Mathf.Clamp01(arrivalMinSpeedRatio);
                targetRotation = Quaternion.LookRotation(temPos - transform.position);
                CtrlAnimState = ControlAnimationState.Move;
                _moveSpeed = _playerStatus.statusCal.movespd;

                // 4. ရောက်သည့်အထိ စောင့်
                await UniTask.WaitUntil(() => CtrlAnimState == ControlAnimationState.Idle,
                    PlayerLoopTiming.Update, token);

                // 5. ရောက်ပြီးတဲ့နောက် delay
                if (this == null || !gameObject)
                {
                    return;
                }

                if (settleDelayMs > 0)
                {
                    await UniTask.Delay(settleDelayMs, cancellationToken: token);
                }

                // 6.Rotation Camera    
                if (this == null || !gameObject)
                {
                    return;
                }

                if (isRotateToCamera)
                {
                    await RotateTowardsCameraAsync(transform, 0.2f); // Camera ဘက်ဆှဲလာမယ်
                }

                // 7. ပြီးကြောင်း Mark လုပ်
                _isMoving = false;
                ResetArrivalSlowdown();
            }
            catch (OperationCanceledException)
            {
                _isMoving = false;
                ResetArrivalSlowdown();
            }
            catch (Exception ex)
            {
                Debug.LogWarning("SimulateMoveTo cancelled or failed: " + ex.Message);
                _isMoving = false;
                ResetArrivalSlowdown();
            }
        }

        private void ResetArrivalSlowdown()
        {
            _arrivalSlowdownDistance = 0;
            _arrivalMinSpeedRatio = 0;
        }

        /// <summary>
        /// Watches point moves (no target, speed above 0) for being stuck. Every 0.75 seconds it
        /// compares samples; if the hero moved no more than 0.02 units horizontally and got less
        /// than 0.03 units closer, it resets to Idle. Example: 0.01 units moved and 0.02 gained
        /// stops the move; 0.01 moved but 0.5 gained does not.
        /// </summary>
        private void UpdateStuckMovementGuard()
        {
            if (target != null && target.IsValid || _moveSpeed <= 0)
            {
                ResetStuckMovementGuard();
                return;
            }

            if (!_hasStuckCheckSample)
            {
                _lastStuckCheckPosition = transform.position;
                _lastStuckCheckDistance = _destinationDistance;
                _stuckCheckElapsed = 0;
                _hasStuckCheckSample = true;
                return;
            }

            _stuckCheckElapsed += Time.deltaTime;
            if (_stuckCheckElapsed < STUCK_CHECK_TIMEOUT)
            {
                return;
            }

            var movedDistance = transform.position - _lastStuckCheckPosition;
            movedDistance.y = 0f;
            var progress = _lastStuckCheckDistance - _destinationDistance;
            if (movedDistance.sqrMagnitude <= STUCK_CHECK_MIN_MOVE_SQR_DISTANCE && progress < STUCK_CHECK_MIN_PROGRESS)
            {
                ResetState();
                return;
            }

            _lastStuckCheckPosition = transform.position;
            _lastStuckCheckDistance = _destinationDistance;
            _stuckCheckElapsed = 0;
        }

        private void ResetStuckMovementGuard()
        {
            _hasStuckCheckSample = false;
            _stuckCheckElapsed = 0;
        }

        /// <summary>
        /// Hero / Enemy ကို Camera ဘက်ဆှဲလာရန် function
        /// </summary>
        private async UniTask RotateTowardsCameraAsync(Transform hero, float duration = 0.2f)
        {
            if (UnityEngine.Camera.main == null)
            {
                return;
            }

            var direction = UnityEngine.Camera.main.transform.position - hero.position;
            direction.y = 0;
            if (direction.sqrMagnitude < 0.001f)
            {
                return;
            }

            var startRot = hero.rotation;
            var targetRot = Quaternion.LookRotation(direction);
            var elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                var t = Mathf.Clamp01(elapsed / duration);
                hero.rotation = Quaternion.Slerp(startRot, targetRot, t);
                await UniTask.Yield();
            }

            hero.rotation = targetRot;
        }

        /// <summary>
        /// Frame order: gesture tracking, pending-skill timeout, skill execution (owner only), then
        /// death or store-open short cuts, selection, animation mapping, touch bookkeeping,
        /// movement and skill cancel.
        /// </summary>
        private void Update()
        {
            TrackPointerGestureStart();
            UpdatePendingEnemySkillIntent();
            if (_heroIdentity == null || _heroIdentity.isOwner)
            {
                animationManager?.UpdateSkillExecution();
            }

            if (CtrlAnimState == ControlAnimationState.Death)
            {
                HeroAnimationState();
                return;
            }

            if (PlayerTradeService.IsLocalStoreOpen)
            {
                CtrlAnimState = ControlAnimationState.Idle;
                HeroAnimationState();
                return;
            }

            TargetLock(); // Click Event ပြုလုပ်ရန်
            HeroAnimationState(); // Character Animation Play ပြုလုပ်ရန်


            if (Input.touchCount > 1)
            {
                // Two or more fingers mark a pinch; _isZoom is only cleared once no finger is
                // down, so lifting one finger of a pinch is not a click.
                _isZoom = true;
            }
            else if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    // A dragging finger marks the gesture as not a click, blocking IsValidClick.
                    _isMoved = false;
                }
            }


            if (CtrlAnimState != ControlAnimationState.Death)
            {
                ClickToMove(); // Character ရွေ့လျားခြင်းကိုလုပ်မည်
                CancelSkill();
            }


            // Runs after ClickToMove, so on the frame the drag ends _isMoved is still false and
            // the release is not taken as a move click.
            if (!_isMoved && Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    _isMoved = true;
                }
            }

            if (Input.touchCount == 0)
            {
                _isZoom = false;
            }
        }

        /// <summary>
        /// Outside casts: a right-click cancels any armed skill; a left-click on ground cancels an
        /// armed lock-target skill (not a free-target one); a left-click on an enemy or player
        /// while a skill is armed only resets the cursor.
        /// </summary>
        private void CancelSkill()
        {
            if (CtrlAnimState == ControlAnimationState.Cast || CtrlAnimState == ControlAnimationState.ActiveSkill)
            {
                return;
            }

            if (UnityEngine.Camera.main == null)
            {
                return;
            }

            var ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Input.GetMouseButtonDown(1))
            {
                if (UseSkill && CtrlAnimState != ControlAnimationState.Death && _isMoved)
                {
                    ClearPendingEnemySkillIntent();
                    _playerSkill.oneShotResetTarget = false;
                    UseFreeSkill = false;
                    UseSkill = false;
                    ClientSettings.Instance.SetMouseCursor(0);
                    castid = 0;
                    SkillRange = 0;
                }
            }

            if (TryGetClickRaycast(ray, out var hit) && hit.collider != null)
            {
                if (hit.collider.CompareTag("Ground") && !UseFreeSkill && Input.GetMouseButtonDown(0))
                {
                    if (UseSkill && CtrlAnimState != ControlAnimationState.Death && _isMoved)
                    {
                        ClearPendingEnemySkillIntent();
                        _playerSkill.oneShotResetTarget = false;
                        UseSkill = false;
                        ClientSettings.Instance.SetMouseCursor(0);
                        castid = 0;
                        SkillRange = 0;
                    }
                }

                if (hit.collider.CompareTag("Enemy") || hit.collider.CompareTag("Player"))
                {
                    if (Input.GetMouseButtonDown(0) && UseSkill &&
                        CtrlAnimState != ControlAnimationState.Death && _isMoved)
                    {
                        ClientSettings.Instance.SetMouseCursor(0);
                    }
                }
            }
        }

        /// <summary>
        /// Maps CtrlAnimState to an AnimationManager state each frame and runs per-state work:
        /// WaitAttack counts down the attack delay, Attack faces the target and rearms the delay,
        /// Cast keeps calling CastSkill for castid, and Attack without a target falls back to Idle.
        /// </summary>
        private void HeroAnimationState()
        {
            switch (CtrlAnimState)
            {
                case ControlAnimationState.Idle:
                    animationManager.AnimationState = animationManager.Idle;
                    break;
                case ControlAnimationState.Move:
                    animationManager.AnimationState = animationManager.Move;
                    break;
                case ControlAnimationState.WaitAttack:
                    animationManager.AnimationState = animationManager.Idle;
                    WaitAttack();
                    break;
                case ControlAnimationState.Attack:
                    if (target == null)
                    {
                        CtrlAnimState = ControlAnimationState.Idle;
                        if (UseSkill)
                        {
                            ResetOldCast();
                        }
                    }
                    else
                    {
                        LookAtTarget(target.TargetPosition).Forget();
                        // The delay is rearmed to 100 every frame of the attack; WaitAttack then
                        // drains it by atkSpd per second, so atkSpd 200 gives a 0.5 second gap
                        // between swings.
                        _delayAttack = 100;
                        _onceAttack = false;
                        animationManager.AnimationState =
                            checkCritical ? animationManager.CriticalAttack : animationManager.Attack;

                        if (UseSkill)
                        {
                            ResetOldCast();
                        }
                    }

                    break;
                case ControlAnimationState.TakeAtk:
                    animationManager.AnimationState = animationManager.TakeAttack;
                    break;
                case ControlAnimationState.Cast:
                    // Cast keeps the hero facing its skill target while PlayerSkill runs the cast
                    // each frame.
                    FaceCurrentCastTarget();
                    _playerSkill.CastSkill(_playerSkill.FindSkillType(castid), _playerSkill.FindSkillIndex(castid));
                    animationManager.AnimationState = animationManager.Cast;
                    break;
                case ControlAnimationState.ActiveSkill:
                    FaceCurrentCastTarget();
                    animationManager.AnimationState = animationManager.ActiveSkill;
                    break;
                case ControlAnimationState.Death:
                    animationManager.AnimationState = animationManager.Death;
                    break;
            }
        }

        /// <summary>
        /// Attack loop step: leaves for Idle when the target can no longer be attacked, drains the
        /// delay, and when it reaches 0 rolls a critical for the current weapon and picks a random
        /// attack animation variant. With no variants for the rolled kind the hero goes Idle
        /// instead.
        /// </summary>
        private void WaitAttack()
        {
            if (!CanStartAutoAttack())
            {
                CtrlAnimState = ControlAnimationState.Idle;
                return;
            }

            if (_delayAttack > 0)
            {
                _delayAttack -= Time.deltaTime * _playerStatus.statusCal.atkSpd;
                return;
            }

            if (_delayAttack <= 0)
            {
                checkCritical = Game.Combat.LineageDamageFormula.RollCritical(
                    _playerStatus.statusCal.criticalRate,
                    ResolveCurrentWeaponTypeForCritical());

                var variantCount = checkCritical
                    ? animationManager.GetAttackVariantCount(true)
                    : animationManager.GetAttackVariantCount(false);
                if (variantCount <= 0)
                {
                    CtrlAnimState = ControlAnimationState.Idle;
                    return;
                }

                typeAttack = UnityEngine.Random.Range(0, variantCount);
                CtrlAnimState = ControlAnimationState.Attack;
            }
        }

        /// <summary>
        /// True while casting, in an active skill, swinging a basic attack or dead.
        /// </summary>
        public bool IsSkillExecuting
        {
            get
            {
                return CtrlAnimState is ControlAnimationState.Cast
                    or ControlAnimationState.ActiveSkill
                    or ControlAnimationState.Attack
                    or ControlAnimationState.Death;
            }
        }

        /// <summary>
        /// Casts a skill by id unless the hero is already casting or dead. Support skills interrupt
        /// basic attacks first; Active skills go through TryCastActive, which interrupts only once
        /// its checks pass; None and Passive return false, and an unknown category throws.
        /// </summary>
        public bool CastActiveSkillAtOnce(int caseID)
        {
            if (CtrlAnimState == ControlAnimationState.Cast ||
                CtrlAnimState == ControlAnimationState.ActiveSkill ||
                CtrlAnimState == ControlAnimationState.Death)
            {
                return false;
            }

            var skillType = _playerSkill.FindSkillType(caseID);
            var skillIndex = _playerSkill.FindSkillIndex(caseID);

            switch (skillType)
            {
                case SkillCategory.Support:
                    if (CtrlAnimState == ControlAnimationState.WaitAttack ||
                        CtrlAnimState == ControlAnimationState.Attack)
                    {
                        InterruptAutoAttack();
                    }

                    return TryCastSupport(caseID, skillIndex);
                case SkillCategory.Active:
                    return TryCastActive(caseID, skillIndex);
                case SkillCategory.Command:
                    return TryExecuteCommandSkill(skillIndex);
                case SkillCategory.None:
                case SkillCategory.Passive:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Needs enough MP. The Ctrl-mode snapshot is taken before target preparation and dropped
        /// if a required locked target cannot be prepared; on success the cast starts at once where
        /// the hero stands.
        /// </summary>
        private bool TryCastSupport(int caseID, int skillIndex)
        {
            var skill = _playerSkill.activeSkillSupport[skillIndex];
            if (_playerStatus.statusCal.mp < skill.mpUse)
            {
                return false;
            }

            _playerSkill.CaptureSupportCastCtrlModeSnapshot();
            if (_playerSkill.SupportSkillRequiresLockedTarget(skillIndex) &&
                !_playerSkill.TryPrepareSupportSkillTarget(skillIndex))
            {
                _playerSkill.ClearSupportCastCtrlModeSnapshot();
                return false;
            }

            castid = caseID;
            CtrlAnimState = ControlAnimationState.Cast;
            ResetMove();
            FaceCurrentCastTarget(SkillCategory.Support, skillIndex);
            _playerSkill.CastSkill(SkillCategory.Support, skillIndex);
            UseSkill = true;
            UseFreeSkill = false;
            return true;
        }

        /// <summary>
        /// Active skill pipeline: refuses while a server verdict is pending, without MP or without
        /// a target (current or last selection). Player targets and Ctrl-mode multi-target skills
        /// must pass the PvP checks. Out of range the hero walks and HandleTargetInteraction starts
        /// the cast later; in range the skill either asks the server or casts locally.
        /// </summary>
        private bool TryCastActive(int caseID, int skillIndex)
        {
            if (_isAwaitingServerSkillApproval)
            {
                return false;
            }

            var skill = _playerSkill.activeSkillAttack[skillIndex];
            if (_playerStatus.statusCal.mp < skill.mpUse)
            {
                return false;
            }

            var skillTarget = target ?? lastTarget;
            if (skillTarget == null)
            {
                return false;
            }

            if (skillTarget.HeroIdentity != null && !CanAttackPlayerTarget(skillTarget.HeroIdentity))
            {
                return false;
            }

            // Reads as: any player target, or a multi-target skill cast with PvP intent.
            if (skillTarget.HeroIdentity != null ||
                skill.targetSkill == TargetSkill.MultipleTarget && HasPvpAttackIntent)
            {
                if (!CanStartPvpAttack())
                {
                    return false;
                }
            }

            if (CtrlAnimState == ControlAnimationState.WaitAttack ||
                CtrlAnimState == ControlAnimationState.Attack)
            {
                InterruptAutoAttack();
            }

            // A selected but not engaged enemy becomes the combat target for the skill.
            if (target == null)
            {
                target = skillTarget;
            }

            _playerSkill.oneShotResetTarget = false;

            var distance = GetCombatTargetDistance(target);

            castid = caseID;
            SkillRange = skill.skillRange;
            UseSkill = true;
            UseFreeSkill = false;

            // Example: range 6 and distance 9 makes the hero walk; at 6 or less
            // HandleTargetInteraction switches to the cast or the approval request.
            if (distance > skill.skillRange)
            {
                targetRotation = Quaternion.LookRotation(target.TargetPosition - transform.position);
                CtrlAnimState = ControlAnimationState.Move;
                _moveSpeed = _playerStatus.statusCal.movespd;
                return true;
            }

            // Only the player-owned enemy skill path runs on the server.
            // PVP target authority for player-only or mixed skills is separate.
            if (RequiresEnemySkillServerApproval(skill, skillTarget))
            {
                if (TryRequestEnemySkillServerApproval(caseID, skillTarget.EnemyIdentity))
                {
                    return true;
                }

                // A refused approval request undoes the armed skill so the hero does not stand in
                // range waiting.
                ResetOldCast();
                castid = 0;
                SkillRange = 0;
                return false;
            }

            CtrlAnimState = ControlAnimationState.Cast;
            ResetMove();
            FaceCurrentCastTarget(SkillCategory.Active, skillIndex);
            _playerSkill.CastSkill(SkillCategory.Active, skillIndex);
            return true;
        }

        /// <summary>
        /// Only lock-target, single-target skills aimed at a networked enemy need a server verdict.
        /// </summary>
        private static bool RequiresEnemySkillServerApproval(ActiveSkillAttack skill, Target requestedTarget)
        {
            return skill.SkillTypeUsed == SkillTypeUsed.LockTarget &&
                   skill.targetSkill == TargetSkill.SingleTarget &&
                   requestedTarget?.EnemyIdentity != null;
        }

        /// <summary>
        /// An absent or invalid target gives float.MaxValue, so every range check treats it as out
        /// of range. Otherwise the distance comes from the Target helper using this hero's radius.
        /// </summary>
        private float GetCombatTargetDistance(Target skillTarget)
        {
            if (skillTarget == null || !skillTarget.IsValid)
            {
                return float.MaxValue;
            }

            var sourceRadius = thisTagret?.GetRadius() ?? 0f;
            return skillTarget.GetCombatDistanceFrom(transform.position, sourceRadius);
        }

        /// <summary>
        /// Sends one approval request and records what it was for. While a request is pending, or
        /// within 0.25 seconds of the last one, it returns true without sending so callers keep
        /// waiting. The request expires after 5 seconds; a non-positive id from the network layer
        /// clears everything and returns false.
        /// </summary>
        private bool TryRequestEnemySkillServerApproval(int skillId, EnemyIdentity enemyIdentity)
        {
            if (_heroCombatNetwork == null || enemyIdentity == null)
            {
                return false;
            }

            if (_isAwaitingServerSkillApproval || Time.unscaledTime < _nextEnemySkillIntentRequestAt)
            {
                return true;
            }

            _nextEnemySkillIntentRequestAt = Time.unscaledTime + EnemySkillIntentRetryInterval;
            _isAwaitingServerSkillApproval = true;
            _pendingServerSkillId = skillId;
            _pendingServerSkillTarget = target;
            _serverSkillApprovalDeadline = Time.unscaledTime + EnemySkillApprovalTimeout;
            var requestId = _heroCombatNetwork.AllocateEnemySkillIntentRequestId();
            _pendingServerSkillRequestId = requestId;
            var returnedRequestId = _heroCombatNetwork.RequestEnemySingleTargetSkillIntent(
                skillId,
                enemyIdentity,
                requestId);
            if (returnedRequestId <= 0)
            {
                ClearPendingEnemySkillIntent();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The request id is read before clearing so the server can still be told to cancel it;
        /// with cancelOnServer false only local bookkeeping is cleared.
        /// </summary>
        private void ClearPendingEnemySkillIntent(bool cancelOnServer = true)
        {
            var requestId = _pendingServerSkillRequestId;
            _isAwaitingServerSkillApproval = false;
            _pendingServerSkillRequestId = 0;
            _pendingServerSkillId = 0;
            _pendingServerSkillTarget = null;
            _serverSkillApprovalDeadline = 0f;
            if (cancelOnServer && requestId > 0 && _heroCombatNetwork != null)
            {
                _heroCombatNetwork.CancelEnemySkillIntent(requestId);
            }
        }

        /// <summary>
        /// Cancels only a selected enemy-skill request owned by this hero's
        /// PurrNet owner scene. Cast, cooldown, MP, combat and command state
        /// are intentionally left untouched by despawn cleanup.
        /// </summary>
        public void CancelPendingEnemySkillIntentOnDespawn()
        {
            if (_isAwaitingServerSkillApproval)
            {
                StopPendingEnemySkillIntent(cancelOnServer: false);
            }

            // The server-owned cast state is authoritative. Clearing only the
            // visual skill slot prevents Update from restarting the animation
            // while this hero leaves its old room.
            animationManager?.CancelPendingSkillCommand();
        }

        /// <summary>
        /// Per-frame watchdog for a pending approval: when the request no longer matches the hero's
        /// state, or its deadline passed, it is stopped. Only a timeout with the selection still
        /// current logs a message and falls back to basic attacks.
        /// </summary>
        private void UpdatePendingEnemySkillIntent()
        {
            if (!_isAwaitingServerSkillApproval)
            {
                return;
            }

            if (!IsPendingEnemySkillIntentCurrent() ||
                Time.unscaledTime >= _serverSkillApprovalDeadline)
            {
                var selectionCurrent = IsPendingEnemySkillIntentCurrent();
                var rejectedTarget = _pendingServerSkillTarget;
                var rejectedSkillId = _pendingServerSkillId;
                StopPendingEnemySkillIntent();
                if (selectionCurrent)
                {
                    LogEnemySkillRejection(rejectedSkillId, "timeout");
                    ResumeAttackAfterRejectedEnemySkill(rejectedTarget);
                }
            }
        }

        /// <summary>
        /// The request stays current only while the same skill is armed, the hero is moving or in
        /// the default state, the target is the one requested and alive, and this owner's network
        /// component is spawned.
        /// </summary>
        private bool IsPendingEnemySkillIntentCurrent()
        {
            return isActiveAndEnabled &&
                   UseSkill &&
                   castid == _pendingServerSkillId &&
                   (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0) &&
                   target == _pendingServerSkillTarget &&
                   target != null &&
                   target.IsValid &&
                   !IsCombatTargetDead(target) &&
                   _heroCombatNetwork != null &&
                   _heroCombatNetwork.isSpawned &&
                   _heroIdentity != null &&
                   _heroIdentity.isOwner;
        }

        /// <summary>
        /// Always clears the request; the armed skill and movement are reset only when that skill
        /// is still the one armed, so a newer skill choice survives.
        /// </summary>
        private void StopPendingEnemySkillIntent(bool cancelOnServer = true)
        {
            var wasSkilling = UseSkill && castid == _pendingServerSkillId;
            ClearPendingEnemySkillIntent(cancelOnServer);
            if (!wasSkilling)
            {
                return;
            }

            UseSkill = false;
            UseFreeSkill = false;
            castid = 0;
            SkillRange = 0;
            _suppressTargetAutoAttack = true;
            ResetMove();
            if (CtrlAnimState == ControlAnimationState.Move || CtrlAnimState == 0)
            {
                CtrlAnimState = ControlAnimationState.Idle;
            }
        }

        /// <summary>
        /// Returns true whenever the armed skill needs approval, whether or not the request could
        /// be sent; when it could not, the skill is disarmed here and the caller's Idle state stops
        /// the hero.
        /// </summary>
        private bool TryRequestPendingEnemySkillServerApproval()
        {
            var skillIndex = _playerSkill.FindSkillIndex(castid);
            if (skillIndex < 0 || skillIndex >= _playerSkill.activeSkillAttack.Count)
            {
                return false;
            }

            var skill = _playerSkill.activeSkillAttack[skillIndex];
            if (!RequiresEnemySkillServerApproval(skill, target))
            {
                return false;
            }

            if (!TryRequestEnemySkillServerApproval(castid, target.EnemyIdentity))
            {
                ResetOldCast();
                castid = 0;
                SkillRange = 0;
                ResetMove();
            }
            return true;
        }

        public event Action<int> ActiveSkillServerApproved;

        /// <summary>
        /// Handles the server verdict for the tracked request. Rejections and verdicts that arrive
        /// after the hero moved on stop the request; a verdict still matching the hero's state
        /// starts the cast with the server's execution id and raises ActiveSkillServerApproved.
        /// </summary>
        private void HandleEnemySkillIntentResolved(
            int requestId,
            int skillId,
            EnemyIdentity enemyIdentity,
            bool approved,
            int executionId,
            string reason)
        {
            if (!_isAwaitingServerSkillApproval ||
                requestId != _pendingServerSkillRequestId)
            {
                // Response identifies one tracked request. Queue order alone
                // is not trusted if a console command ever changes timing.
                return;
            }

            // Stale when the skill id, target, state or deadline no longer match what was
            // requested.
            var selectionCurrent = skillId == _pendingServerSkillId &&
                                   IsPendingEnemySkillIntentCurrent() &&
                                   Time.unscaledTime < _serverSkillApprovalDeadline &&
                                   target.EnemyIdentity == enemyIdentity;

            if (!approved || !selectionCurrent)
            {
                var rejectedTarget = _pendingServerSkillTarget;
                // An approved but stale request is cancelled on the server; a rejected one has
                // nothing to cancel.
                StopPendingEnemySkillIntent(cancelOnServer: approved);
                if (!approved)
                {
                    LogEnemySkillRejection(skillId, reason);
                    if (selectionCurrent)
                    {
                        ResumeAttackAfterRejectedEnemySkill(rejectedTarget);
                    }
                }

                return;
            }

            // Approved and current: cleared locally without a cancel, since the server is about to
            // run it.
            ClearPendingEnemySkillIntent(cancelOnServer: false);
            var skillIndex = _playerSkill.FindSkillIndex(skillId);
            if (skillIndex < 0)
            {
                return;
            }

            _playerSkill.SetApprovedEnemySkillExecution(executionId, requestId);
            _playerSkill.oneShotResetTarget = false;
            if (CtrlAnimState == ControlAnimationState.WaitAttack ||
                CtrlAnimState == ControlAnimationState.Attack)
            {
                InterruptAutoAttack();
            }
            UseSkill = true;
            CtrlAnimState = ControlAnimationState.Cast;
            ResetMove();
            FaceCurrentCastTarget(SkillCategory.Active, skillIndex);
            _playerSkill.CastSkill(SkillCategory.Active, skillIndex);
            // If CastSkill left the hero Idle, the cast did not start and basic attacks resume on
            // the target.
            if (CtrlAnimState == ControlAnimationState.Idle)
            {
                ResumeAttackAfterRejectedEnemySkill(target);
            }

            ActiveSkillServerApproved?.Invoke(skillId);
        }

        /// <summary>
        /// Falls back to basic attacks on the enemy whose skill was rejected, but only if the hero
        /// is idle, alive, has no skill armed and that enemy is still the attackable target.
        /// </summary>
        private void ResumeAttackAfterRejectedEnemySkill(Target rejectedTarget)
        {
            if (CtrlAnimState != ControlAnimationState.Idle ||
                UseSkill ||
                UseFreeSkill ||
                target != rejectedTarget ||
                target == null ||
                !target.IsValid ||
                target.EnemyIdentity == null ||
                _playerStatus == null ||
                _playerStatus.statusCal.hp <= 0 ||
                !CanStartAutoAttack())
            {
                return;
            }

            TryExecuteAttackCommand();
        }

        private void LogEnemySkillRejection(int skillId, string reason)
        {
            var skillName = _playerSkill?.FindSkill(skillId)?.skillName;
            GLog.I?.AddPersonalMessages(
                _heroIdentity,
                GLogMessageType.Validation,
                GetEnemySkillRejectionMessage(skillName, reason),
                Color.yellow);
        }

        /// <summary>
        /// Maps the server's reason string to a localized message; unknown reasons use the generic
        /// rejection text and an empty name uses the unknown-skill text.
        /// </summary>
        private static string GetEnemySkillRejectionMessage(string skillName, string reason)
        {
            var messageKey = reason switch
            {
                "cooldown" => LockitKey.log_mess_skill_cooldown,
                "rate_limited" => LockitKey.log_mess_skill_rate_limited,
                "execution_pending" => LockitKey.log_mess_skill_pending,
                "insufficient_mp" => LockitKey.log_mess_skill_insufficient_mp,
                "out_of_range" => LockitKey.log_mess_skill_out_of_range,
                "item_requirement_failed" => LockitKey.log_mess_skill_equipment_required,
                "invalid_skill_or_target" => LockitKey.log_mess_skill_invalid_target,
                "timeout" => LockitKey.log_mess_skill_timeout,
                _ => LockitKey.log_mess_skill_rejected
            };
            var safeSkillName = string.IsNullOrWhiteSpace(skillName)
                ? LocalizationManager.TranslateKey(LockitKey.log_mess_unknown_skill)
                : skillName;
            // Angle brackets become full-width forms so a skill name cannot be read as rich-text
            // markup when the message is shown.
            safeSkillName = safeSkillName.Replace('<', '＜').Replace('>', '＞');
            return string.Format(LocalizationManager.TranslateKey(messageKey), safeSkillName);
        }

        /// <summary>
        /// လက်ရှိルーピングနေသော အလိုအလျောက် တိုက်ခိုက်မှု (Button တိုက်ခိုက်မှု) ကို ရပ်တန့်စေပါသည်။
        /// Skill ဆက်လက်တိုက်ခိုက်ရန် ဖြတ်တောက်လိုပါက အဆပြေရန် (Recovery) အတွက် သုံးရန်ကောင်းပါတယ်။
        /// </summary>
        private void InterruptAutoAttack()
        {
            // လက်ရှိ Attack အခြေအနေကို စစ်ဆေး၍ Idle သို့ ပြန်ရွှေ့ပါသည်။
            switch (CtrlAnimState)
            {
                case ControlAnimationState.WaitAttack:
                    _delayAttack = 0;
                    _onceAttack = false;
                    CtrlAnimState = ControlAnimationState.Idle;
                    break;
                case ControlAnimationState.Attack:
                    // WaitAttack already shows the idle animation; Attack forces it back at once
                    // so the swing stops immediately.
                    animationManager.AnimationState = animationManager.Idle;
                    CtrlAnimState = ControlAnimationState.Idle;
                    _onceAttack = false;
                    break;
            }
        }

        public event Action HeroMovie;

        private void OnHeroMovie()
        {
            HeroMovie?.Invoke();
        }

        /// <summary>
        /// Starts a cast for the id directly, without MP, range or target checks; refused while
        /// casting, attacking or dead. The per-frame Cast state then runs CastSkill.
        /// </summary>
        public bool GetCastID(int caseID)
        {
            if (CtrlAnimState == ControlAnimationState.Cast ||
                CtrlAnimState == ControlAnimationState.ActiveSkill ||
                CtrlAnimState == ControlAnimationState.Death ||
                CtrlAnimState == ControlAnimationState.Attack)
            {
                return false;
            }

            castid = caseID;
            CtrlAnimState = ControlAnimationState.Cast;
            ResetMove();
            FaceCurrentCastTarget(_playerSkill.FindSkillType(caseID), _playerSkill.FindSkillIndex(caseID));
            return true;
        }

        private void FaceCurrentCastTarget()
        {
            FaceCurrentCastTarget(_playerSkill.FindSkillType(castid), _playerSkill.FindSkillIndex(castid));
        }

        /// <summary>
        /// Snaps the hero toward the skill's look position at once and stores it in targetRotation
        /// so the Move lerp does not turn the hero back; positions almost on top of the hero are
        /// ignored.
        /// </summary>
        private void FaceCurrentCastTarget(SkillCategory skillType, int skillIndex)
        {
            if (!TryResolveCastLookPosition(skillType, skillIndex, out var lookPosition))
            {
                return;
            }

            var direction = new Vector3(
                lookPosition.x - transform.position.x,
                0f,
                lookPosition.z - transform.position.z);
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            targetRotation = Quaternion.LookRotation(direction);
            transform.rotation = targetRotation;
        }

        private bool TryResolveCastLookPosition(
            SkillCategory skillType,
            int skillIndex,
            out Vector3 lookPosition)
        {
            lookPosition = default;
            switch (skillType)
            {
                case SkillCategory.Support:
                    return TryResolveSupportSkillLookPosition(skillIndex, out lookPosition);
                case SkillCategory.Active:
                    return TryResolveActiveSkillLookPosition(skillIndex, out lookPosition);
                default:
                    return false;
            }
        }

        private bool TryResolveActiveSkillLookPosition(int skillIndex, out Vector3 lookPosition)
        {
            lookPosition = default;
            if (skillIndex < 0 || skillIndex >= _playerSkill.activeSkillAttack.Count)
            {
                return false;
            }

            var skill = _playerSkill.activeSkillAttack[skillIndex];
            if (skill == null)
            {
                return false;
            }

            // Single-target skills fire their impact VFX at TargetPosition.
            // Free-target skills are resolved from their confirmed ground
            // position instead, so only that type may claim a locked target.
            if (skill.SkillTypeUsed == SkillTypeUsed.FreeTarget && UseFreeSkill)
            {
                // Free-target skills only aim at FreePosSkill while UseFreeSkill is set; otherwise
                // they fall through and, not being lock-target, do not turn the hero.
                lookPosition = FreePosSkill;
                return true;
            }

            if (skill.SkillTypeUsed != SkillTypeUsed.LockTarget)
            {
                return false;
            }

            return TryGetCurrentCombatTargetPosition(out lookPosition);
        }

        private bool TryResolveSupportSkillLookPosition(int skillIndex, out Vector3 lookPosition)
        {
            lookPosition = default;
            if (skillIndex < 0 || skillIndex >= _playerSkill.activeSkillSupport.Count)
            {
                return false;
            }

            var skill = _playerSkill.activeSkillSupport[skillIndex];
            // Self-only support skills do not turn the hero.
            if (skill == null || !SupportSkillUsesExternalTarget(skill))
            {
                return false;
            }

            return TryGetCurrentCombatTargetPosition(out lookPosition);
        }

        /// <summary>
        /// Looks at the current combat target, or else the last selection if it is a combat target;
        /// neutral selections are never faced.
        /// </summary>
        private bool TryGetCurrentCombatTargetPosition(out Vector3 lookPosition)
        {
            lookPosition = default;
            var skillTarget = target != null && target.IsValid && target.IsCombatTarget
                ? target
                : lastTarget != null && lastTarget.IsValid && lastTarget.IsCombatTarget
                    ? lastTarget
                    : null;
            if (skillTarget == null)
            {
                return false;
            }

            lookPosition = skillTarget.TargetPosition;
            return true;
        }

        /// <summary>
        /// True for status-effect and instant-heal support skills whose effect mask includes
        /// enemies or allies.
        /// </summary>
        private static bool SupportSkillUsesExternalTarget(ActiveSkillSupport skill)
        {
            var usesEnemyOrPartyTarget = skill.supportActionType is SupportActionType.StatusEffect
                or SupportActionType.InstantHeal;
            return usesEnemyOrPartyTarget &&
                   (skill.effectTargetMask & (StatusEffectTargetMask.Enemy |
                                              StatusEffectTargetMask.Ally)) != 0;
        }

        /// <summary>
        /// Disarms the skill and resets the cursor but leaves castid and SkillRange for callers to
        /// clear.
        /// </summary>
        public void ResetOldCast()
        {
            ClearPendingEnemySkillIntent();
            UseSkill = false;
            UseFreeSkill = false;
            ClientSettings.Instance?.SetMouseCursor(0);
        }

        /// <summary>
        /// Reads as: return unless castid is an escape scroll and the hero is in Cast or
        /// ActiveSkill. Only then are the cast and its presentation ended and the hero returned to
        /// Idle.
        /// </summary>
        internal void InterruptEscapeScrollPresentation()
        {
            if (!PlayerSkill.PlayerSkill.IsEscapeScroll(castid) ||
                CtrlAnimState != ControlAnimationState.Cast &&
                CtrlAnimState != ControlAnimationState.ActiveSkill)
            {
                return;
            }

            _playerSkill.CastBreak();
            animationManager.EndCancelledCastPresentation();
            ResetOldCast();
            castid = 0;
            SkillRange = 0;
            CtrlAnimState = ControlAnimationState.Idle;
        }

        /// <summary>
        /// PurrNet တိုက်ရိုက် Prediction ရဲ့ Animation Cast ပေးပို့မှုပျက်ကျခြင်းကို ကိုင်တွယ်ရန်
        /// Server side ရဲ့ MP cost သို့မဟုတ် Cooldown ကြောင့် တိုက်ရိုက်ပယ်ချခံရသည့်အခါ Client ဘက်က predicted effect ကို cleanup ပြုလုပ်ရန်
        /// ယခု Function ကို Network Reject signal ဝင်လာချိန်တွင် ခေါ်ယူရန်အတွက် သင့်လျော်ပါသည်။
        /// </summary>
        public void RecoverCancelledAnimationSkill(float visualTailSeconds = 0f)
        {
            // Predicted effects are cut first, optionally keeping a visual tail for the given
            // seconds, before the skill and auto-attack state are cleared.
            _playerSkill?.CancelCurrentSkillExecution(visualTailSeconds);
            ClearPendingEnemySkillIntent();
            UseSkill = false;
            UseFreeSkill = false;
            castid = 0;
            SkillRange = 0;
            _suppressTargetAutoAttack = true;
            AutoAttack = false;
            // Only cast states drop to Idle; a move or attack state is left as it is.
            if (CtrlAnimState == ControlAnimationState.Cast ||
                CtrlAnimState == ControlAnimationState.ActiveSkill)
            {
                CtrlAnimState = ControlAnimationState.Idle;
            }
        }

        /// <summary>
        /// Bumping into anything tagged "Collider" stops the current move.
        /// </summary>
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (hit.gameObject.CompareTag("Collider"))
            {
                ResetMove();
            }
        }

        /// <summary>
        /// No synced weapon, item id 0 or an unknown item all count as WeaponType.Null for the
        /// critical roll.
        /// </summary>
        private WeaponType ResolveCurrentWeaponTypeForCritical()
        {
            if (_weaponSync == null || _weaponSync.WeaponItemId == 0)
            {
                return WeaponType.Null;
            }

            var weaponItem = ItemData.instance.Get_Item(_weaponSync.WeaponItemId);
            if (weaponItem == null)
            {
                return WeaponType.Null;
            }

            return weaponItem.weaponType;
        }

        /// <summary>
        /// Subscribes once to equipment events, and only when this instance drives local equipment
        /// and has weapon renderers; afterwards the currently equipped weapon is applied
        /// immediately.
        /// </summary>
        private void InitWeapon()
        {
            if (!CanDriveLocalEquipment())
            {
                return;
            }

            if (RenderWeapon == null || RenderFilterWeapon == null)
            {
                return;
            }

            if (_isWeaponEquipmentSubscribed)
            {
                return;
            }

            E.DropItem += GetWeaponEquipment;
            E.PutEquipItem += GetWeaponEquipment;
            E.PickUpItem += GetWeaponEquipment;
            E.EquipmentPlayerLoaded += GetWeaponEquipment;
            E.RemoteEquipItem += GetWeaponEquipment;
            // Equipment put on or taken off goes to the server, so others see it. The loaded
            // event is left out: local slots hold defaults until the server's snapshot arrives.
            E.PutEquipItem += SyncEquipmentSnapshotToServer;
            E.RemoteEquipItem += SyncEquipmentSnapshotToServer;
            E.UpdateStatus += RefreshEquipmentPenaltyStatus;
            _isWeaponEquipmentSubscribed = true;
            GetWeaponEquipment();
        }

        [SerializeField] private HeroIdentity _heroIdentity;
        public PlayerStatus PlayerStatus => _playerStatus;
        public HeroIdentity HeroIdentity => _heroIdentity;
        public bool IsAwaitingServerSkillApproval => _isAwaitingServerSkillApproval;

        /// <summary>
        /// Set from outside through SetCtrlMode; it is the only source of PvP attack intent.
        /// </summary>
        public bool IsCtrlModeEnabled { get; private set; }
        public bool HasPvpAttackIntent => IsCtrlModeEnabled;

        /// <summary>
        /// A player may be attacked only with Ctrl mode on or when the target is freely attackable,
        /// and only if neither side stands in a peaceful zone.
        /// </summary>
        public bool CanAttackPlayerTarget(HeroIdentity targetIdentity)
        {
            return targetIdentity != null &&
                   (IsCtrlModeEnabled || targetIdentity.IsFreelyAttackable) &&
                   CanStartPvpAttack(targetIdentity);
        }

        /// <summary>
        /// Caches sibling components and subscribes to approval verdicts; OnDestroy removes both
        /// subscriptions. A serialized HeroIdentity takes precedence over the sibling lookup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            animationManager = GetComponent<AnimationManager>();
            _playerSkill = GetComponent<PlayerSkill.PlayerSkill>();
            _playerStatus = GetComponent<PlayerStatus>();
            _heroCombatNetwork = GetComponent<HeroCombatNetwork>();
            if (_heroCombatNetwork != null)
            {
                _heroCombatNetwork.EnemySkillIntentResolved += HandleEnemySkillIntentResolved;
            }

            if (_heroIdentity == null)
            {
                _heroIdentity = GetComponent<HeroIdentity>();
            }

            controller = GetComponent<CharacterController>();
            if (!IsDedicatedServerRuntime())
            {
                PlayerTradeService.OnStoreEditReceived += OpenPlayerTradeEditor;
            }

            if (IsDedicatedServerRuntime())
            {
                DisableDedicatedServerAnimationComponents();
            }
        }

        public void SetCtrlMode(bool isEnabled)
        {
            IsCtrlModeEnabled = isEnabled;
        }

        [Header("Lobby Preview")]
        [SerializeField]
        private Transform _selectionMarker;

        public void SetSelectionMarkerActive(bool isActive)
        {
            if (_selectionMarker == null)
            {
                return;
            }

            var markerObject = _selectionMarker.gameObject;
            if (markerObject.activeSelf != isActive)
            {
                markerObject.SetActive(isActive);
            }
        }

        /// <summary>
        /// Sets the layer numbers and initial state, then on clients waits for GameManager.I and
        /// for the weapon sync to spawn before InitWeapon. Dedicated servers stop after the initial
        /// state, and destruction cancels the waits.
        /// </summary>
        private async void Start()
        {
            try
            {
                LayerActiveGround = 11;
                _layerActiveItem = 10;
                _layerActiveEnemy = 9;
                _destinationPosition = transform.position;
                // Only a GameManager on this same object is cached; other code falls back to
                // GameManager.I.
                _gameManager = GetComponent<GameManager>();
                thisTagret = new Target(gameObject);
                flinchValue = StartFlinchValue;
                _delayAttack = 100;
                DeadSpawnPoint = GameObject.FindGameObjectWithTag("SpawnHero");
                SetDefaultColor();
                CtrlAnimState = ControlAnimationState.Idle;
                if (NetworkManager.main != null && NetworkManager.main.isServer && !NetworkManager.main.isClient)
                {
                    return;
                }
                await UniTask.WaitUntil(() => GameManager.I != null,
                    PlayerLoopTiming.Update,
                    this.GetCancellationTokenOnDestroy());

                if (_weaponSync != null && !_weaponSync.isSpawned)
                {
                    await UniTask.WaitUntil(() => _weaponSync == null || _weaponSync.isSpawned,
                        PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
                }

                InitWeapon();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cancels any pending approval on the server and removes every subscription; equipment
        /// handlers are only removed if InitWeapon added them.
        /// </summary>
        private void OnDestroy()
        {
            ClearPendingEnemySkillIntent();
            PlayerTradeService.OnStoreEditReceived -= OpenPlayerTradeEditor;

            if (_heroCombatNetwork != null)
            {
                _heroCombatNetwork.EnemySkillIntentResolved -= HandleEnemySkillIntentResolved;
            }
            if (!_isWeaponEquipmentSubscribed)
            {
                return;
            }

            E.DropItem -= GetWeaponEquipment;
            E.PutEquipItem -= GetWeaponEquipment;
            E.PickUpItem -= GetWeaponEquipment;
            E.EquipmentPlayerLoaded -= GetWeaponEquipment;
            E.RemoteEquipItem -= GetWeaponEquipment;
            E.PutEquipItem -= SyncEquipmentSnapshotToServer;
            E.RemoteEquipItem -= SyncEquipmentSnapshotToServer;
            E.UpdateStatus -= RefreshEquipmentPenaltyStatus;
            _isWeaponEquipmentSubscribed = false;
        }

        /// <summary>
        /// A disabled hero stops its pending request and cancels it on the server.
        /// </summary>
        private void OnDisable()
        {
            if (_isAwaitingServerSkillApproval)
            {
                StopPendingEnemySkillIntent();
            }
        }

        /// <summary>
        /// A dedicated server has no use for animation, so Animators, legacy Animations and PurrNet
        /// NetworkAnimators, inactive children included, are switched off.
        /// </summary>
        private void DisableDedicatedServerAnimationComponents()
        {
            foreach (var animator in GetComponentsInChildren<Animator>(true))
            {
                if (animator != null)
                {
                    animator.enabled = false;
                }
            }

            foreach (var animation in GetComponentsInChildren<Animation>(true))
            {
                if (animation != null)
                {
                    animation.enabled = false;
                }
            }

            foreach (var networkAnimator in GetComponentsInChildren<global::PurrNet.NetworkAnimator>(true))
            {
                if (networkAnimator != null)
                {
                    networkAnimator.enabled = false;
                }
            }
        }

        public Transform currentWeapon;
        public Transform weaponSword;
        public Transform weaponStaff;
        public Transform weaponDagger;
        public Transform weaponBow;
        public MeshRenderer RenderWeapon;
        public MeshFilter RenderFilterWeapon;
        public HeroWeaponSync _weaponSync;

        private bool _isWeaponEquipmentSubscribed;

        private GameManager _gameManager;
        /// <summary>
        /// Starts true so the first click counts; only a touch drag sets it false until the touch
        /// ends.
        /// </summary>
        private bool _isMoved = true;
        /// <summary>
        /// Starts true, so clicks are ignored until the end of the first frame with no touches.
        /// </summary>
        private bool _isZoom = true;
        private readonly int layerActiveNpc = 13;
        private bool _isCanDropItem = true;
        private float catchTime = 0.25f;
        private int _lastEnemySelectionFrame = -1;

        private bool alreadyLockSkill;

        //Hero Component 
        private int _layerActiveEnemy = 9;
        private readonly int _layerActivePlayer = 8;
        public int LayerActiveGround = 11;
        private int _layerActiveItem = 10;

        private AnimationManager animationManager;

        public ClassType classType;
        private bool checkCritical;

        private CharacterController controller;
        private Vector3 ctargetPos;
        private ControlAnimationState _ctrlAnimState;

        private float _destinationDistance;
        private Vector3 _destinationPosition;
        private float flinchValue;

        private bool _isDoubleClk;
        private float _lastClickTime;
        private Vector3 _movedir;
        private float _moveSpeed;
        private bool _onceAttack;
        private bool _suppressTargetAutoAttack;
        private Target _lastEnemySelectionFrameTarget;
        private NpcName _selectedEnemyName;
        private float _delayAttack = 100;
        private bool wasPointerOverUIOnTouchBegan;
        private float _arrivalSlowdownDistance;
        private float _arrivalMinSpeedRatio;
        private Vector3 _lastStuckCheckPosition;
        private float _lastStuckCheckDistance;
        private float _stuckCheckElapsed;
        private bool _hasStuckCheckSample;

        private PlayerSkill.PlayerSkill _playerSkill;
        private PlayerStatus _playerStatus;
        private HeroCombatNetwork _heroCombatNetwork;
        private bool _isAwaitingServerSkillApproval;
        private int _pendingServerSkillRequestId;
        private int _pendingServerSkillId;
        private Target _pendingServerSkillTarget;
        private float _serverSkillApprovalDeadline;
        private const float EnemySkillIntentRetryInterval = 0.25f;
        private const float EnemySkillApprovalTimeout = 5f;
        private float _nextEnemySkillIntentRequestAt;
        /// <summary>
        /// Length of the equipment snapshot: slot index is the equipment type value minus 1.
        /// </summary>
        private const int EquipmentSlotCount = 12;
        /// <summary>
        /// Distance beyond which clicking away drops the last selection.
        /// </summary>
        private const float DISTANCE_TO_LOST_TARGET = 15;
        /// <summary>
        /// Squared form of a 0.02 unit minimum movement, compared against sqrMagnitude.
        /// </summary>
        private const float STUCK_CHECK_MIN_MOVE_SQR_DISTANCE = 0.0004f;
        private const float STUCK_CHECK_MIN_PROGRESS = 0.03f;
        private const float STUCK_CHECK_TIMEOUT = 0.75f;
        private const float BlockedStoreClickLogInterval = 2f;
        private float _nextBlockedStoreClickLogAt;

        private Vector3 targetPos;
        private Quaternion targetRotation;

        /// <summary>
        /// Shows the weapon mesh and material for an item id and updates the animation style. Id 0
        /// hides the weapon and uses the unarmed style; an id missing from ItemData returns without
        /// changing mesh or style.
        /// </summary>
        private void ApplyWeapon(int itemId)
        {
            if (RenderWeapon == null || RenderFilterWeapon == null)
            {
                return;
            }

            RenderWeapon.enabled = true;

            if (itemId == 0)
            {
                RenderFilterWeapon.sharedMesh = null;
                RenderWeapon.enabled = false;
                UpdateCombatAnimationStyle(WeaponType.Null);
                return;
            }

            var dataItem = ItemData.instance.Get_Item(itemId);
            if (dataItem == null)
            {
                return;
            }

            RenderFilterWeapon.sharedMesh = dataItem.ItemWorld3D;
            RenderWeapon.sharedMaterial = dataItem.ItemWorld3DMaterialAsset;

            ApplyWeaponAttachment(dataItem);
            UpdateCombatAnimationStyle(dataItem.weaponType);
        }

        /// <summary>
        /// Waits until the weapon sync is spawned and then asks the server to set the weapon,
        /// unless this instance no longer drives local equipment.
        /// </summary>
        private async UniTaskVoid WaitAndApplyWeapon(int itemId)
        {
            if (_weaponSync == null)
            {
                return;
            }

            await UniTask.WaitUntil(() => _weaponSync.isSpawned, PlayerLoopTiming.Update);

            if (!CanDriveLocalEquipment())
            {
                return;
            }

            _weaponSync.SetWeaponServerRpc(itemId);
        }

        /// <summary>
        /// Deferred snapshot send for when the weapon sync was not spawned yet at the moment of the
        /// change.
        /// </summary>
        private async UniTaskVoid WaitAndSyncEquipmentSnapshot(int[] equippedItemIds)
        {
            if (_weaponSync == null || equippedItemIds == null)
            {
                return;
            }

            await UniTask.WaitUntil(() => _weaponSync.isSpawned, PlayerLoopTiming.Update);

            if (!CanDriveLocalEquipment())
            {
                return;
            }

            _weaponSync.SyncEquipmentSnapshot(equippedItemIds);
        }

        /// <summary>
        /// Applies the first hand slot in SlotEquipmentItems order that holds an item and marks
        /// GameManager as armed; with none, the weapon is hidden. The equipment penalty is
        /// recalculated either way.
        /// </summary>
        private void GetWeaponEquipment()
        {
            if (GameManager.I.SlotEquipmentItems == null)
            {
                return;
            }

            GameManager.I.IsEquipmentWeapon = false;

            foreach (var slotItem in GameManager.I.SlotEquipmentItems)
            {
                switch (slotItem.equipmentType)
                {
                    case EquipmentType.Right_Hand:
                    case EquipmentType.Left_Hand:
                    case EquipmentType.Two_Hand:
                        if (slotItem.item_id != 0)
                        {
                            ApplyWeapon(slotItem.item_id);
                            GameManager.I.IsEquipmentWeapon = true;
                            RefreshEquipmentPenaltyStatus();
                            return;
                        }

                        break;
                }
            }

            ApplyWeapon(0);
            RefreshEquipmentPenaltyStatus();
        }

        /// <summary>
        /// Builds a fixed snapshot of equipped item ids, one per slot: an equipment type value of 3
        /// writes index 2, and values outside 1..12 are skipped. The snapshot goes to the server
        /// now, or after the weapon sync spawns.
        /// </summary>
        private void SyncEquipmentSnapshotToServer()
        {
            if (_weaponSync == null ||
                GameManager.I?.SlotEquipmentItems == null)
            {
                return;
            }

            if (!CanDriveLocalEquipment())
            {
                return;
            }

            var equippedItemIds = new int[EquipmentSlotCount];
            foreach (var slotItem in GameManager.I.SlotEquipmentItems)
            {
                var slotIndex = (int)slotItem.equipmentType - 1;
                if (slotIndex >= 0 && slotIndex < equippedItemIds.Length)
                {
                    equippedItemIds[slotIndex] = slotItem.item_id;
                }
            }

            if (_weaponSync.isSpawned)
            {
                _weaponSync.SyncEquipmentSnapshot(equippedItemIds);
                return;
            }

            WaitAndSyncEquipmentSnapshot(equippedItemIds);
        }

        /// <summary>
        /// Moves the single currentWeapon transform to the bone for the item's weapon type and
        /// resets its local transform; other weapon types, or no currentWeapon, leave it where it
        /// is.
        /// </summary>
        public void ApplyWeaponAttachment(Item item)
        {
            if (item == null)
            {
                return;
            }

            Transform attachPoint;
            switch (item.weaponType)
            {
                case WeaponType.Sword:
                    attachPoint = weaponSword;
                    break;
                case WeaponType.Staff:
                    attachPoint = weaponStaff;
                    break;
                case WeaponType.Dagger:
                    attachPoint = weaponDagger;
                    break;
                case WeaponType.Bow:
                    attachPoint = weaponBow;
                    break;
                default:
                    attachPoint = null;
                    break;
            }

            if (attachPoint != null)
            {
                if (currentWeapon == null)
                {
                    return;
                }

                currentWeapon.SetParent(attachPoint);
                currentWeapon.localPosition = Vector3.zero;
                currentWeapon.localRotation = Quaternion.identity;
                currentWeapon.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Offline always true; online the weapon sync's ownership decides, and without one the
        /// hero's ownership, with a missing identity allowed.
        /// </summary>
        private bool CanDriveLocalEquipment()
        {
            if (NetworkManager.main == null)
            {
                return true;
            }

            if (_weaponSync != null)
            {
                return _weaponSync.isOwner;
            }

            return _heroIdentity == null || _heroIdentity.isOwner;
        }

        /// <summary>
        /// Evaluates level and class penalties from GameManager's equipment and player, using the
        /// class of GameManager.I's own HeroController, and notifies status listeners.
        /// </summary>
        private void RefreshEquipmentPenaltyStatus()
        {
            if (GameManager.I?.PlayerStatus == null ||
                GameManager.I.SlotEquipmentItems == null ||
                ItemData.instance == null)
            {
                return;
            }

            var characterLevel = GameManager.I.PlayerStatus.status.lv;
            var classType = GameManager.I.HeroController.classType;
            var penaltyState = Game.Combat.EquipmentPenaltyCalculator.Evaluate(
                GameManager.I.SlotEquipmentItems,
                characterLevel,
                classType,
                ItemData.instance);
            GameManager.I.PlayerStatus.SetPenaltyStates(
                penaltyState.HasWeaponTypePenalty,
                penaltyState.GradePenaltyLevel,
                notifyStatusUpdated: true);
        }

        /// <summary>
        /// The animation manager is looked up again if Awake has not run yet.
        /// </summary>
        public void UpdateCombatAnimationStyle(WeaponType weaponType)
        {
            if (animationManager == null) animationManager = GetComponent<AnimationManager>();
            if (animationManager == null)
            {
                return;
            }

            animationManager.SetCombatAnimationStyleForWeapon(weaponType);
        }
    }
}
