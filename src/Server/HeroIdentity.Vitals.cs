/*
 * Handles a hero's HP/MP on the server: it applies replicated vitals, runs time-based
 * regeneration, consumes bag items and applies their restore and progression effects, and undoes
 * registrations on destroy or despawn. Most entry points call CacheComponents first so the sibling
 * components they need are looked up. Results then reach PlayerStatus through ApplyVitals or
 * SyncVitals. ApplyVitals also tells the party service on the server and raises
 * ClientPresentationChanged on clients. Regeneration keeps one timestamp each for HP and MP that
 * carries over between ticks, and the static ServerInstances list and instance counters are shared
 * by all heroes.
 */
using PurrNet;
using PurrNet.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Player.Controller.HeroController;
using Game.Combat;
using Game.Bag;
using Game.Content;
using Game.Locations;
using Game.Skill;
using Game.Slot;
using Game.Slot.Enum;
using Player.Controller;
using Player.Controller.PlayerSkill;
using Server.Party;
using Server.Chat;
using UI;
using UI.Message;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;
using ItemData = Menu.ItemData;
using Newtonsoft.Json;
using Time = UnityEngine.Time;

namespace Server
{
    public partial class HeroIdentity : PlayerIdentity<HeroIdentity>
    {
        /// <summary>
        /// Shared by every hero; it is removed from both in OnDestroy and in server-side
        /// OnDespawned, and a second Remove just returns false.
        /// </summary>
        private static readonly List<HeroIdentity> ServerInstances = new();
        private static readonly Dictionary<PlayerID, uint> OwnerStateSequences = new();
        private readonly List<NetworkRules> _combatLogoutRules = new();
        /// <summary>
        /// Cleared together with PeacefulZone.ForgetHero on destroy and on server despawn.
        /// </summary>
        private readonly List<PeacefulZone> _peacefulZones = new();
        public string TradeTitle { get; private set; } = string.Empty;
        private LocationsType _serverCurrentLocation = LocationsType.None;

        /// <summary>
        /// The target name is the skill's name when skillId is positive, the skill id as text if
        /// the skill can't be found, and otherwise the BaseStatUpgradeType name cast from
        /// baseStatType.
        /// </summary>
        private void ShowProgressionPresentation(int skillId, int skillLevel, byte baseStatType, int baseStatLevel, int spentSp)
        {
            if (UI.Message.GLog.I == null)
            {
                return;
            }

            var targetName = skillId > 0
                ? _playerSkill?.FindSkill(skillId)?.skillName ?? skillId.ToString()
                : ((BaseStatUpgradeType)baseStatType).ToString();
            // Skills show skillLevel and base stats show baseStatLevel; spentSp is passed as the
            // third message argument.
            var displayLevel = skillId > 0 ? skillLevel : baseStatLevel;
            UI.Message.GLog.I.AddPersonalMessages(
                this,
                GLogMessageType.Skill,
                NorroVel.Localizations.LocalizationManager.TranslateKey(LockitKey.log_mess_skill_learned),
                new List<object> { targetName, displayLevel, spentSp },
                Color.green);
        }

        /// <summary>
        /// Writes HP/MP into PlayerStatus, keeps the server's party vitals current, and then raises
        /// the client presentation event.
        /// </summary>
        private void ApplyVitals(int currentHp, int currentMp)
        {
            CacheComponents();
            if (_playerStatus == null)
            {
                return;
            }

            LogServerVitalsTrace($"ApplyVitals incomingHpMp={currentHp}/{currentMp}");
            _playerStatus.ApplyReplicatedVitals(currentHp, currentMp);

            // Why: 서버 쪽 PartyService는 member.vital을 authoritative 값으로 유지해야 파티창 HP/MP 막대가 실제 hp/mp와 어긋나지 않는다.
            // 아이템 사용으로 회복될 때 파티원에게 vitals 변화가 전달되지 않으면 파티창 HP/MP 바가 어긋나 보인다.
            if (base.isServer)
            {
                if (base.owner.HasValue)
                {
                    Server.Party.PartyService.Current?.NotifyVitalsChanged(base.owner.Value);
                }
            }

            // Runs on server and client alike; the called method returns at once unless this
            // process is a client with an owned hero.
            NotifyClientPresentationChanged();
        }

        private void NotifyClientPresentationChanged()
        {
            if (NetworkManager.main == null || !NetworkManager.main.isClient || !base.owner.HasValue)
            {
                return;
            }

            ClientPresentationChanged?.Invoke(base.owner.Value);
        }

        private void ApplyRegenTick()
        {
            CacheComponents();
            // A dead hero (hp <= 0) gets no regeneration, and its timestamps do not move.
            if (_playerStatus == null || _playerStatus.statusCal.hp <= 0)
            {
                return;
            }

            var now = PlayerStatus.TimeProvider.Now;
            // A timestamp of zero or less counts as unset, so the first tick measures from now
            // rather than from time zero, which would restore a huge amount.
            if (_lastServerHpRegenRequestTime <= 0d)
            {
                _lastServerHpRegenRequestTime = now;
            }

            if (_lastServerMpRegenRequestTime <= 0d)
            {
                _lastServerMpRegenRequestTime = now;
            }

            // In combat both timestamps reset to now so combat time is never banked for later
            // regeneration; the current vitals are re-sent unchanged.
            if (_playerStatus.IsRegenBlockedByCombat())
            {
                _lastServerHpRegenRequestTime = now;
                _lastServerMpRegenRequestTime = now;
                SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
                LogServerVitalsTrace("ApplyRegenTick rejectedCombatRegen");
                return;
            }

            // Clamped at zero in case the time provider goes backwards.
            var hpSeconds = Mathf.Max(0f, (float)(now - _lastServerHpRegenRequestTime));
            var mpSeconds = Mathf.Max(0f, (float)(now - _lastServerMpRegenRequestTime));
            var hpAmount = CalculateRegenAmount(_playerStatus.hpRegenTimeCal, _playerStatus.hpRegenTime, hpSeconds);
            var mpAmount = CalculateRegenAmount(_playerStatus.mpRegenTimeCal, _playerStatus.mpRegenTime, mpSeconds);
            // Each timestamp advances only when its floored amount is above 0, so elapsed time
            // keeps accumulating across ticks until at least one unit is restored.
            if (hpAmount > 0)
            {
                _lastServerHpRegenRequestTime = now;
            }

            if (mpAmount > 0)
            {
                _lastServerMpRegenRequestTime = now;
            }
            // Capped at max, e.g. hp 98 + 5 with hpMax 100 resolves to 100.
            var resolvedHp = Mathf.Min(_playerStatus.hpMax, _playerStatus.statusCal.hp + hpAmount);
            var resolvedMp = Mathf.Min(_playerStatus.mpMax, _playerStatus.statusCal.mp + mpAmount);
            LogServerVitalsTrace($"ApplyRegenTick serverHpMp={_playerStatus.statusCal.hp}/{_playerStatus.statusCal.mp} maxHpMp={_playerStatus.hpMax}/{_playerStatus.mpMax} resolvedHpMp={resolvedHp}/{resolvedMp}");
            // Compared against the values before ApplyVitals, so the save below runs only when HP
            // or MP actually rose.
            var changed = resolvedHp != _playerStatus.statusCal.hp ||
                          resolvedMp != _playerStatus.statusCal.mp;
            ApplyVitals(resolvedHp, resolvedMp);
            // The resolved values are sent on every tick, even when nothing changed.
            RpcSyncVitals(resolvedHp, resolvedMp);
            if (changed)
            {
                _playerStatus.SettingsStatusSave();
            }
        }

        /// <summary>
        /// Uses the calculated regen time when positive, else the base time, as seconds per
        /// restored unit. Example: calculated 0, base 2, tickSeconds 3.5 gives 0.5 per second, then
        /// 1.75, floored to 1. Both times at 0 are clamped to 0.1 seconds, which means 10 units per
        /// second.
        /// </summary>
        private static int CalculateRegenAmount(float calculatedRegenTime, float baseRegenTime, float tickSeconds)
        {
            var regenTime = calculatedRegenTime > 0f ? calculatedRegenTime : baseRegenTime;
            var restoredUnitsPerSecond = 1f / Mathf.Max(0.1f, regenTime);
            return Mathf.Max(0, Mathf.FloorToInt(restoredUnitsPerSecond * tickSeconds));
        }

        /// <summary>
        /// Accepts only non-equipment, non-gold items and returns for bottle types that map to a
        /// cleanse effect id. The bag is charged before any effect runs.
        /// </summary>
        private void ApplyConsumableIntent(int itemId)
        {
            CacheComponents();
            if (_playerStatus == null || !_playerStatus.IsAlive)
            {
                return;
            }

            var item = ItemData.instance != null ? ItemData.instance.Get_Item(itemId) : null;
            if (item == null || item.equipment_Type != EquipmentType.Null || item.gold)
            {
                return;
            }

            if (item.bottle_Type.GetCleansedEffectId() != null)
            {
                return;
            }

            if (!TryConsumeServerBagItem(itemId))
            {
                // A missing item still re-sends HP/MP so the owner falls back to the server's
                // values.
                LogServerVitalsTrace($"ApplyConsumableIntent rejectedMissingItem itemId={itemId}");
                SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
                return;
            }

            ApplyConsumableEffectOnly(itemId);
        }

        /// <summary>
        /// Applies an item's effects without touching the bag, so it does not check whether the
        /// hero owns the item.
        /// </summary>
        private void ApplyConsumableEffectOnly(int itemId)
        {
            CacheComponents();
            if (_playerStatus != null && !_playerStatus.IsAlive)
            {
                return;
            }

            if (_playerStatus == null)
            {
                return;
            }

            var item = ItemData.instance != null ? ItemData.instance.Get_Item(itemId) : null;
            if (item == null || item.equipment_Type != EquipmentType.Null || item.gold)
            {
                return;
            }

            if (item.hp > 0 || item.mp > 0)
            {
                // Per-step syncing is turned off here because the single SyncVitals at the end
                // covers both restore and progression.
                _playerStatus.ApplyConsumableRestore(item.hp, item.mp, syncVitals: false);
            }

            if (item.exp > 0 || item.sp > 0)
            {
                // Level-up presentation and vitals syncing are suppressed. Instead the owner gets
                // a progression snapshot, and combat stats are re-sent because gaining exp may
                // raise the level.
                var leveledUp = _playerStatus.ApplyProgressReward(
                    item.exp,
                    item.sp,
                    playLevelUpPresentation: false,
                    syncLevelUpVitals: false,
                    syncFinalVitals: false,
                    traceReason: $"UseConsumable server itemId={itemId}");
                SyncConsumableProgressionToOwner(itemId, leveledUp);
                _heroCombatNetwork?.SyncAuthoritativeCombatStats();
            }

            LogServerVitalsTrace($"ApplyConsumableEffect itemId={itemId} hpMpRestore={item.hp}/{item.mp} expSp={item.exp}/{item.sp} resolvedHpMp={_playerStatus.statusCal.hp}/{_playerStatus.statusCal.mp}");
            SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
        }

        /// <summary>
        /// Sends level, exp, sp and current HP/MP only to the owning client. The payload is
        /// identical to SyncInstantSupportProgressionToOwner apart from the trace text.
        /// </summary>
        private void SyncConsumableProgressionToOwner(int itemId, bool leveledUp)
        {
            if (!base.owner.HasValue || _playerStatus == null)
            {
                return;
            }

            ApplyProgressionSnapshotTargetRpc(
                base.owner.Value,
                _playerStatus.status.lv,
                _playerStatus.status.exp,
                _playerStatus.status.sp,
                _playerStatus.statusCal.hp,
                _playerStatus.statusCal.mp,
                0,
                0,
                0,
                0,
                0,
                leveledUp,
                $"UseConsumable replicated itemId={itemId}");
        }

        public void SyncInstantSupportProgressionToOwner(int skillId, bool leveledUp)
        {
            // Being public, it checks isServer itself before sending.
            if (!isServer || !base.owner.HasValue || _playerStatus == null)
            {
                return;
            }

            ApplyProgressionSnapshotTargetRpc(
                base.owner.Value,
                _playerStatus.status.lv,
                _playerStatus.status.exp,
                _playerStatus.status.sp,
                _playerStatus.statusCal.hp,
                _playerStatus.statusCal.mp,
                0,
                0,
                0,
                0,
                0,
                leveledUp,
                $"UseConsumable instant support skillId={skillId}");
        }

        private void ApplyLevelUpIntent()
        {
            CacheComponents();
            if (_playerStatus == null)
            {
                return;
            }

            // Pending level-ups are resolved on the server, then the resulting HP/MP are pushed
            // out.
            _playerStatus.ApplyPendingLevelUpOnServer();
            SyncVitals(_playerStatus.statusCal.hp, _playerStatus.statusCal.mp);
        }

        private void LogServerVitalsTrace(string reason)
        {
            // Logging depends on PlayerStatus.TraceVitalsChanges, but callers still build the
            // interpolated message string before this check.
            if (_playerStatus == null || !_playerStatus.TraceVitalsChanges)
            {
                return;
            }

            _playerStatus.LogVitalsTrace("ServerVitals " + reason);
        }

        /// <summary>
        /// Each reference is fetched only while null, so after the first call repeated calls cost a
        /// few null checks. Every method that reads these fields calls it first.
        /// </summary>
        private void CacheComponents()
        {
            if (_playerStatus == null)
            {
                _playerStatus = GetComponent<PlayerStatus>();
            }

            if (_heroController == null)
            {
                _heroController = GetComponent<Player.Controller.HeroController.HeroController>();
            }

            if (_playerSkill == null)
            {
                _playerSkill = GetComponent<PlayerSkill>();
            }

            if (_networkTransform == null)
            {
                _networkTransform = GetComponent<NetworkTransform>();
            }

            if (_characterController == null)
            {
                _characterController = GetComponent<CharacterController>();
            }
            if (_heroCombatNetwork == null)
            {
                _heroCombatNetwork = GetComponent<HeroCombatNetwork>();
            }
            if (_heroSkillEffectNetwork == null)
            {
                _heroSkillEffectNetwork = GetComponent<HeroSkillEffectNetwork>();
            }
            if (_heroWeaponSync == null)
            {
                _heroWeaponSync = GetComponent<HeroWeaponSync>();
            }
            if (_gameManager == null)
            {
                _gameManager = GetComponent<Game.GameManager>();
            }
        }

        /// <summary>
        /// Decrements the first slot holding itemId with a positive amount. A slot going from 1 to
        /// 0 is reset to an empty slot (id 0, no equipment or bottle type). It relies on the caller
        /// having run CacheComponents to set _gameManager.
        /// </summary>
        private bool TryConsumeServerBagItem(int itemId)
        {
            if (_gameManager == null || _gameManager.BagItems == null)
            {
                return false;
            }

            for (var i = 0; i < _gameManager.BagItems.Count; i++)
            {
                var bag = _gameManager.BagItems[i];
                if (bag == null || bag.item_id != itemId || bag.item_amount <= 0)
                {
                    continue;
                }

                bag.item_amount--;
                if (bag.item_amount <= 0)
                {
                    bag.item_id = 0;
                    bag.item_amount = 0;
                    bag.equipmentType = EquipmentType.Null;
                    bag.typeBottle = BottleType.Null;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Undoes this hero's registrations. The counters are clamped so they never go below zero.
        /// </summary>
        private void OnDestroy()
        {
            base.OnDestroy();
            DestroyCombatLogoutRules();
            PeacefulZone.ForgetHero(this);
            _peacefulZones.Clear();
            ServerChatPlayerDirectory.Current?.Unregister(this);
            ServerInstances.Remove(this);
            LiveInstanceCount = Mathf.Max(0, LiveInstanceCount - 1);
            // _countedAsSpawned makes SpawnedInstanceCount drop exactly once, whichever of
            // OnDespawned or OnDestroy runs first.
            if (_countedAsSpawned)
            {
                SpawnedInstanceCount = Mathf.Max(0, SpawnedInstanceCount - 1);
                _countedAsSpawned = false;
            }
        }

        protected override void OnDespawned(bool asServer)
        {
            // The owner is captured before base.OnDespawned runs and only on the client pass, for
            // the event raised at the end.
            var despawnedOwner = asServer ? null : owner;
            if (asServer)
            {
                PeacefulZone.ForgetHero(this);
                _peacefulZones.Clear();
            }
            if (asServer)
            {
                ServerChatPlayerDirectory.Current?.Unregister(this);
                // The position is saved with force on server despawn, before the hero leaves the
                // instance list.
                PersistServerTransformPosition(force: true);
            }
            if (asServer)
            {
                ServerInstances.Remove(this);
            }
            if (_countedAsSpawned)
            {
                SpawnedInstanceCount = Mathf.Max(0, SpawnedInstanceCount - 1);
                _countedAsSpawned = false;
            }

            base.OnDespawned(asServer);
            // Clients raise the presentation change for the despawned owner so listeners can drop
            // that hero.
            if (despawnedOwner.HasValue && NetworkManager.main != null && NetworkManager.main.isClient)
            {
                ClientPresentationChanged?.Invoke(despawnedOwner.Value);
            }
        }
    }
}
