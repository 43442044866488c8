/*
 * Drives the hero status panel: HP, MP and EXP sliders and labels, level, eight body-stat bars,
 * and a grid of status effects and consumable cooldowns. In runtime mode it waits until
 * GameManager's skill and status objects are ready. It then subscribes to game events, redraws on
 * each, and polls penalty flags every 250 ms. In lobby mode, SetLobbySnapshot cancels that binding
 * and draws a fixed HeroStatusSnapshot instead. One CancellationTokenSource ties the wait and the
 * polling loop to the binding. OnDisable removes the handlers and cancels; OnEnable binds again
 * unless lobby mode was set.
 */
using System;
using System.Linq;
using System.Threading;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game;
using Game.Combat;
using Game.Skill;
using Game.Slot.Enum;
using Game.StatusEffects;
using TMPro;
using UI.Item;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Controller
{
    public class HeroStatus : MonoBehaviour
    {
        #region Variable
        private Player.Controller.PlayerSkill.PlayerSkill _playerSkill;
        private PlayerStatus _playerStatus;
        /// <summary>
        /// Prefab instantiated into the grid once per visible effect or active cooldown on every
        /// rebuild.
        /// </summary>
        [SerializeField] private BuffBarItem itemSkillHotBar;
        [SerializeField] private RawImage avatar;
        [SerializeField] private TMP_Text expLabel;
        [SerializeField] private Slider expSlider;
        [SerializeField] private GridLayoutGroup grid;
        [SerializeField] private TMP_Text hpLabel;
        [SerializeField] private Slider hpSlider;
        [SerializeField] private TMP_Text lvlLabel;
        [SerializeField] private TMP_Text mpLabel;
        [SerializeField] private Slider mpSlider;
        [SerializeField] private GameObject penalty;
        [Header("Lobby Body Status")]
        [SerializeField] private BodyStatusView attackBodyStatus;
        [SerializeField] private BodyStatusView defenseBodyStatus;
        [SerializeField] private BodyStatusView attackSpeedBodyStatus;
        [SerializeField] private BodyStatusView criticalRateBodyStatus;
        [SerializeField] private BodyStatusView accuracyBodyStatus;
        [SerializeField] private BodyStatusView evasionBodyStatus;
        [SerializeField] private BodyStatusView moveSpeedBodyStatus;
        [SerializeField] private BodyStatusView attackRangeBodyStatus;
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// Per-instance copy of the avatar material, so setting the threshold here does not change
        /// the shared material other images use.
        /// </summary>
        protected Material _iconMaterial;
        /// <summary>
        /// Last grade-penalty flag seen by the polling loop; the grid is rebuilt only when this or
        /// the level below changes.
        /// </summary>
        private bool _lastGradePenalty;
        /// <summary>
        /// Starts at -1, so the first poll triggers a grid rebuild unless the current level is also
        /// -1.
        /// </summary>
        private int _lastGradePenaltyLevel = -1;
        /// <summary>
        /// Once set by SetLobbySnapshot, both OnEnable and the end of the async wait refuse to bind
        /// to runtime data.
        /// </summary>
        private bool _isLobbySnapshotMode;
        #endregion

        #region Build-In
        private void Awake()
        {
            // Binding starts from Awake. The first OnEnable then finds _cancellation already set
            // and does not start a second wait.
            _cancellation = new CancellationTokenSource();
            WaitAndInitAsync(_cancellation.Token).Forget();
        }

        private void OnEnable()
        {
            // Only a re-enable after OnDisable has cleared the token source starts a new binding.
            if (_cancellation != null || _isLobbySnapshotMode)
            {
                return;
            }

            _cancellation = new CancellationTokenSource();
            WaitAndInitAsync(_cancellation.Token).Forget();
        }

        private async UniTaskVoid WaitAndInitAsync(CancellationToken token)
        {
            try
            {
                // Checked once per Update until the game manager, an initialized skill object and
                // a status object all exist; cancelling the token ends the wait through the caught
                // exception.
                await UniTask.WaitUntil(
                    () => GameManager.I != null
                          && GameManager.I.PlayerSkill != null
                          && GameManager.I.PlayerSkill.IsInit
                          && GameManager.I.PlayerStatus != null,
                    PlayerLoopTiming.Update,
                    token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Lobby mode may have been switched on while waiting, so the bind is abandoned rather
            // than overwriting the snapshot view.
            if (token.IsCancellationRequested || _isLobbySnapshotMode)
            {
                return;
            }

            _playerSkill = GameManager.I.PlayerSkill;
            _playerStatus = GameManager.I.PlayerStatus;
            _playerStatus.LogVitalsTrace(
                $"HeroStatus bound ui={name}#{GetInstanceID()} playerStatus={_playerStatus.name}#{_playerStatus.GetInstanceID()}");

            avatar.texture = GameManager.I.HeroController.HeroImage;
            // Created only once, so rebinding after a disable reuses the same material instead of
            // copying it again.
            if (_iconMaterial == null)
            {
                _iconMaterial = new Material(avatar.material);
                avatar.material = _iconMaterial;
            }

            // Handlers are added on every bind; OnDisable removes the same set, which keeps
            // repeated enable and disable from stacking duplicate handlers.
            GameManager.I.E.LoadPlayerStatus += ChangePlayerStatus;
            GameManager.I.E.UpdateStatus += ChangePlayerStatus;
            GameManager.I.E.ChangePlayerStatus += ChangePlayerStatus;

            GameManager.I.E.UsedItem += OnItemUsed;
            GameManager.I.E.ChangeBuffItem += SetViewBuff;
            GameManager.I.E.PutEquipItem += OnEquipmentChanged;
            GameManager.I.E.RemoteEquipItem += OnEquipmentChanged;
            GameManager.I.E.BaffPlayerLoaded += RestoreBuff;

            // Draws once immediately, since the events above may have fired before this binding
            // existed.
            ChangePlayerStatus();
            RestoreBuff();

            // Penalty flags are polled rather than event driven; the loop stops with the same
            // token that started this binding.
            MonitorPenaltyAsync(token).Forget();
        }

        /// <summary>
        /// Switches permanently to lobby mode and cancels any runtime binding first. If any core
        /// slider or label is missing, it stops without drawing. Fractions are clamped to 0..1 and
        /// become 0 without a hero or with a zero maximum. For example, CurrentHp 30 and MaxHp 120
        /// give a slider value of 0.25 and the label "30 / 120".
        /// </summary>
        public void SetLobbySnapshot(HeroStatusSnapshot snapshot)
        {
            _isLobbySnapshotMode = true;
            CancelRuntimeBinding();

            if (!hpSlider || !mpSlider || !expSlider || !hpLabel || !mpLabel || !expLabel || !lvlLabel)
            {
                return;
            }

            float hpValue = snapshot.HasHero && snapshot.MaxHp > 0
                ? Mathf.Clamp01(snapshot.CurrentHp / (float)snapshot.MaxHp)
                : 0f;
            float mpValue = snapshot.HasHero && snapshot.MaxMp > 0
                ? Mathf.Clamp01(snapshot.CurrentMp / (float)snapshot.MaxMp)
                : 0f;
            float expValue = snapshot.HasHero
                ? Mathf.Clamp01(snapshot.ExpPercent)
                : 0f;

            hpSlider.value = hpValue;
            mpSlider.value = mpValue;
            expSlider.value = expValue;
            // The HP fraction also drives the avatar's black-and-white threshold.
            SetDelayForSkill(hpSlider.value);

            hpLabel.text = snapshot.HasHero ? $"{snapshot.CurrentHp} / {snapshot.MaxHp}" : string.Empty;
            mpLabel.text = snapshot.HasHero ? $"{snapshot.CurrentMp} / {snapshot.MaxMp}" : string.Empty;
            // An ExpPercent of 0.4567 shows as "45.67%".
            expLabel.text = snapshot.HasHero ? $"{expValue * 100:F2}%" : string.Empty;
            lvlLabel.text = snapshot.HasHero ? snapshot.Level.ToString() : string.Empty;
            ApplyBodyStatusSnapshot(snapshot);

            // The snapshot has no penalty data, so the marker is always hidden.
            if (penalty != null)
            {
                penalty.SetActive(false);
            }

            // The snapshot carries no effects, so the grid is left empty.
            ClearBuffGrid();
        }

        /// <summary>
        /// Removes the handlers and stops the runtime binding; OnEnable binds again when the panel
        /// is shown.
        /// </summary>
        private void OnDisable()
        {
            var gm = GameManager.I;
            var evt = gm != null ? gm.E : null;
            if (evt != null)
            {
                evt.LoadPlayerStatus -= ChangePlayerStatus;
                evt.UpdateStatus -= ChangePlayerStatus;
                evt.ChangePlayerStatus -= ChangePlayerStatus;
                evt.ChangeBuffItem -= SetViewBuff;
                evt.UsedItem -= OnItemUsed;
                evt.PutEquipItem -= OnEquipmentChanged;
                evt.RemoteEquipItem -= OnEquipmentChanged;
                evt.BaffPlayerLoaded -= RestoreBuff;
            }

            if (_cancellation != null)
            {
                CancelRuntimeBinding();
            }
        }
        #endregion

        #region Callback
        private void RestoreBuff()
        {
            if (_playerSkill == null || _playerStatus == null)
            {
                return;
            }

            SetViewBuff();
        }

        private void OnItemUsed()
        {
            ChangePlayerStatus();
            SetViewBuff();
        }

        private void OnEquipmentChanged()
        {
            ChangePlayerStatus();
            SetViewBuff();
        }

        /// <summary>
        /// The this == null check catches a destroyed component whose handler is still subscribed.
        /// Unlike the snapshot path, the fractions are not clamped here. For example, hp 50 of
        /// hpMax 200 gives 0.25 and the label "50 / 200". A zero maximum gives 0 instead of
        /// dividing by zero.
        /// </summary>
        private void ChangePlayerStatus()
        {
            if (this == null || _playerStatus == null)
            {
                return;
            }

            if (!hpSlider || !mpSlider || !expSlider || !hpLabel || !mpLabel || !expLabel || !lvlLabel)
            {
                return;
            }

            float mpValue = _playerStatus.mpMax > 0
                ? (float)_playerStatus.statusCal.mp / _playerStatus.mpMax
                : 0f;
            float hpValue = _playerStatus.hpMax > 0
                ? (float)_playerStatus.statusCal.hp / _playerStatus.hpMax
                : 0f;
            float expValue = _playerStatus.expMax > 0f
                ? _playerStatus.status.exp / _playerStatus.expMax
                : 0f;

            hpSlider.value = hpValue;
            mpSlider.value = mpValue;
            expSlider.value = expValue;
            SetDelayForSkill(hpValue);

            hpLabel.text = $"{_playerStatus.statusCal.hp} / {_playerStatus.hpMax}";
            mpLabel.text = $"{_playerStatus.statusCal.mp} / {_playerStatus.mpMax}";
            expLabel.text = $"{expValue * 100:F2}%";
            lvlLabel.text = _playerStatus.status.lv.ToString();
            ApplyRuntimeBodyStatus();
            _playerStatus.LogVitalsTrace(
                $"HeroStatus view ui={name}#{GetInstanceID()} hpValue={hpValue:0.###} mpValue={mpValue:0.###} expValue={expValue:0.###}");
        }

        /// <summary>
        /// Scales the eight snapshot stats against each other. Each bar gets a fill between 0.2 and
        /// 0.8 according to where its value falls between the smallest and largest of the eight.
        /// For example, if attack is the largest stat, attack fills 0.8 and the smallest stat fills
        /// 0.2. When all eight are equal, every bar sits at 0.5.
        /// </summary>
        private void ApplyBodyStatusSnapshot(HeroStatusSnapshot snapshot)
        {
            if (!snapshot.HasHero)
            {
                ClearBodyStatus();
                return;
            }

            float min = Mathf.Min(snapshot.Attack, snapshot.Defense);
            float max = Mathf.Max(snapshot.Attack, snapshot.Defense);
            min = Mathf.Min(min, snapshot.AttackSpeed);
            max = Mathf.Max(max, snapshot.AttackSpeed);
            min = Mathf.Min(min, snapshot.CriticalRate);
            max = Mathf.Max(max, snapshot.CriticalRate);
            min = Mathf.Min(min, snapshot.Accuracy);
            max = Mathf.Max(max, snapshot.Accuracy);
            min = Mathf.Min(min, snapshot.Evasion);
            max = Mathf.Max(max, snapshot.Evasion);
            min = Mathf.Min(min, snapshot.MoveSpeed);
            max = Mathf.Max(max, snapshot.MoveSpeed);
            min = Mathf.Min(min, snapshot.AttackRange);
            max = Mathf.Max(max, snapshot.AttackRange);

            attackBodyStatus?.SetRelativeValue(snapshot.Attack, min, max);
            defenseBodyStatus?.SetRelativeValue(snapshot.Defense, min, max);
            attackSpeedBodyStatus?.SetRelativeValue(snapshot.AttackSpeed, min, max);
            criticalRateBodyStatus?.SetRelativeValue(snapshot.CriticalRate, min, max);
            accuracyBodyStatus?.SetRelativeValue(snapshot.Accuracy, min, max);
            evasionBodyStatus?.SetRelativeValue(snapshot.Evasion, min, max);
            moveSpeedBodyStatus?.SetRelativeValue(snapshot.MoveSpeed, min, max);
            attackRangeBodyStatus?.SetRelativeValue(snapshot.AttackRange, min, max);
        }

        /// <summary>
        /// Each bar compares the calculated stat with that stat minus the equipment bonus. A
        /// missing equipment sum counts as a bonus of 0, which makes the two values equal.
        /// </summary>
        private void ApplyRuntimeBodyStatus()
        {
            if (_playerStatus?.statusCal == null)
            {
                ClearBodyStatus();
                return;
            }

            SumEquip equip = _playerStatus.statusEquip;

            attackBodyStatus?.SetValue(_playerStatus.statusCal.atk, _playerStatus.statusCal.atk - (equip?.atk ?? 0));
            defenseBodyStatus?.SetValue(_playerStatus.statusCal.def, _playerStatus.statusCal.def - (equip?.def ?? 0));
            attackSpeedBodyStatus?.SetValue(_playerStatus.statusCal.atkSpd, _playerStatus.statusCal.atkSpd - (equip?.atkSpd ?? 0f));
            criticalRateBodyStatus?.SetValue(_playerStatus.statusCal.criticalRate, _playerStatus.statusCal.criticalRate - (equip?.criticalRate ?? 0f));
            accuracyBodyStatus?.SetValue(_playerStatus.statusCal.accuracy, _playerStatus.statusCal.accuracy - (equip?.accuracy ?? 0));
            evasionBodyStatus?.SetValue(_playerStatus.statusCal.evasion, _playerStatus.statusCal.evasion - (equip?.evasion ?? 0));
            moveSpeedBodyStatus?.SetValue(_playerStatus.statusCal.movespd, _playerStatus.statusCal.movespd - (equip?.movespd ?? 0f));
            attackRangeBodyStatus?.SetValue(_playerStatus.statusCal.atkRange, _playerStatus.statusCal.atkRange - (equip?.atkRange ?? 0f));
        }

        private void ClearBodyStatus()
        {
            attackBodyStatus?.Clear();
            defenseBodyStatus?.Clear();
            attackSpeedBodyStatus?.Clear();
            criticalRateBodyStatus?.Clear();
            accuracyBodyStatus?.Clear();
            evasionBodyStatus?.Clear();
            moveSpeedBodyStatus?.Clear();
            attackRangeBodyStatus?.Clear();
        }

        protected void SetDelayForSkill(float delay)
        {
            if (_iconMaterial == null)
            {
                return;
            }

            _iconMaterial.SetFloat("_BW_Threshold", delay);
        }

        [Serializable]
        private sealed class BodyStatusView
        {
            [SerializeField] private Slider slider;
            [SerializeField] private TMP_Text labelSlider;
            [SerializeField] private bool showOneDecimal;
            [SerializeField] private float maxValue = 100f;

            /// <summary>
            /// The bar spans from 90% of the base value (never below 0) up to maxValue, with a span
            /// of at least 0.01, and fills from 0 to 1. For example, base 50, value 60 and maxValue
            /// 100 give a range of 45 to 100 and a fill of about 0.27. A base above maxValue, such
            /// as 200, gives a range of 180 to 180.01, so any value above 180.01 fills completely.
            /// </summary>
            public void SetValue(float value, float baseValue)
            {
                float safeMax = maxValue > 0f ? maxValue : 1f;
                float min = Mathf.Max(0f, baseValue * 0.9f);
                SetRelativeValue(value, min, min + Mathf.Max(0.01f, safeMax - min), 0f, 1f);
            }

            /// <summary>
            /// Forces the slider to a 0..1 range on every call, then maps the value's position
            /// between minValue and maxValue onto minFill to maxFill. An empty or inverted range
            /// places the bar at the midpoint of the fill range. The slider changes without firing
            /// its change event, and the label shows one decimal or a rounded whole number.
            /// </summary>
            public void SetRelativeValue(float value, float minValue, float maxValue, float minFill = 0.2f, float maxFill = 0.8f)
            {
                if (slider != null)
                {
                    slider.minValue = 0f;
                    slider.maxValue = 1f;
                    slider.wholeNumbers = false;
                    float relative = maxValue > minValue
                        ? Mathf.InverseLerp(minValue, maxValue, value)
                        : 0.5f;
                    slider.SetValueWithoutNotify(Mathf.Lerp(minFill, maxFill, relative));
                }

                if (labelSlider != null)
                {
                    labelSlider.text = showOneDecimal ? value.ToString("0.0") : Mathf.RoundToInt(value).ToString();
                }
            }

            public void Clear()
            {
                if (slider != null)
                {
                    slider.SetValueWithoutNotify(0f);
                }

                if (labelSlider != null)
                {
                    labelSlider.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Polls every 250 ms while the token is live and stops for good once the game manager or
        /// status object is gone. The penalty marker is toggled only when its state differs. The
        /// buff grid is rebuilt only when the grade-penalty flag or level changes.
        /// </summary>
        private async UniTaskVoid MonitorPenaltyAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (GameManager.I == null || GameManager.I.PlayerStatus == null)
                    break;

                bool currentPenalty = GameManager.I.PlayerStatus.isPenalty;
                bool currentGradePenalty = GameManager.I.PlayerStatus.isGradePenalty;
                int currentGradePenaltyLevel = GameManager.I.PlayerStatus.gradePenaltyLevel;

                if (penalty && penalty.activeSelf != currentPenalty)
                {
                    penalty.SetActive(currentPenalty);
                }

                if (_lastGradePenalty != currentGradePenalty || _lastGradePenaltyLevel != currentGradePenaltyLevel)
                {
                    _lastGradePenalty = currentGradePenalty;
                    _lastGradePenaltyLevel = currentGradePenaltyLevel;
                    SetViewBuff();
                }

                await UniTask.Delay(250, false, PlayerLoopTiming.Update, token);
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: it destroys every child, then adds one item per visible
        /// effect, then the two cleanse cooldowns. Grade-penalty effects are shown only while the
        /// status reports a grade penalty. Nothing is drawn before binding completes, while the
        /// panel is inactive in the hierarchy, or while MonoHelper.Scope is null.
        /// </summary>
        private void SetViewBuff()
        {
            if (this == null || grid == null || _playerStatus == null || _playerSkill == null)
            {
                return;
            }

            if (MonoHelper.Scope == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            ClearBuffGrid();

            var controller = _playerStatus.StatusEffectController;
            if (controller == null)
            {
                return;
            }

            foreach (var effect in controller.ActiveEffects.Where(IsVisibleStatusEffect))
            {
                if (_playerStatus.isGradePenalty || !EquipmentPenaltyStatusEffectService.IsGradePenaltyEffect(effect))
                {
                    ItemAddStatusEffectToHotBar(effect);
                }
            }

            var gm = GameManager.I;
            if (gm != null)
            {
                AddConsumableCooldown(gm.GetCleanseCooldown(BottleType.Antidote));
                AddConsumableCooldown(gm.GetCleanseCooldown(BottleType.Bandage));
            }
        }

        /// <summary>
        /// Adds an item only while the cooldown's expiry, measured against unscaled time, lies in
        /// the future and the item id resolves to an item.
        /// </summary>
        private void AddConsumableCooldown((int itemId, double expiresAtTime) cooldown)
        {
            if (cooldown.expiresAtTime <= Time.unscaledTimeAsDouble)
            {
                return;
            }

            Menu.Item item = Menu.ItemData.instance?.Get_Item(cooldown.itemId);
            if (item == null)
            {
                return;
            }

            BuffBarItem obj = Instantiate(itemSkillHotBar, grid.transform, false);
            obj.InitializeConsumableCooldown(item, cooldown.expiresAtTime);
        }

        private void ItemAddStatusEffectToHotBar(AppliedStatusEffect effect)
        {
            if (effect?.Data == null)
            {
                return;
            }

            var obj = Instantiate(itemSkillHotBar, grid.transform, false);
            // Uses Unity's object truth test to stop if instantiation produced no live object.
            if (obj == false)
            {
                return;
            }

            // A source skill is looked up only for non-system effects with a nonzero source id;
            // system effects are passed with no source skill.
            Game.Skill.Skill sourceSkill = null;
            if (!effect.Data.isSystemEffect && effect.Data.sourceSkillId != 0)
            {
                sourceSkill = StatusEffectSkillResolver.ResolveSourceSkill(effect.Data.sourceSkillId);
            }

            bool isDebuff = !effect.Data.isSystemEffect;
            obj.InitializeStatusEffect(effect, sourceSkill, isDebuff);
        }

        /// <summary>
        /// Each child is queued for destruction, and Unity removes it at the end of the frame, so
        /// new items are added alongside ones still pending removal.
        /// </summary>
        private void ClearBuffGrid()
        {
            if (grid == null)
            {
                return;
            }

            foreach (Transform child in grid.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Cancels and disposes the token source, then clears the field so OnEnable can create a
        /// fresh one later; calling it again does nothing.
        /// </summary>
        private void CancelRuntimeBinding()
        {
            if (_cancellation == null)
            {
                return;
            }

            _cancellation.Cancel();
            _cancellation.Dispose();
            _cancellation = null;
        }

        /// <summary>
        /// An effect is shown only while it is not expired, has data, and has a positive remaining
        /// duration.
        /// </summary>
        private static bool IsVisibleStatusEffect(AppliedStatusEffect effect)
        {
            return effect != null && !effect.IsExpired && effect.Data != null && effect.RemainingDuration > 0f;
        }

        #endregion
    }
}
