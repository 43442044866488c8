/*
 * Drives one target panel that shows either an enemy's vitals, name, drop items and support
 * skills, or a player's name with the HP/MP panels hidden. GetHpTarget and GetHpPlayerTarget
 * switch the target. ShowHPbar(true) subscribes OnDamageEnemy to the game's DamageEnemy event, and
 * a player target subscribes RefreshPlayerTargetVitals to UpdateStatus. ShowHPbar(false) and the
 * delayed hide tear both down. Each show, cancel or hide bumps _targetPanelVisibilityVersion, so a
 * pending hide routine or fade callback that sees a newer version does nothing. Drop and skill
 * entries share one grid, and their combined count decides whether the list scrolls.
 */
using DG.Tweening;
using Menu;
using PurrNet;
using System.Collections;
using System.Collections.Generic;
using Assets.Script.Enemy;
using Assets.Script.Game;
using Client.VContainer;
using Game;
using Player.Controller.HeroController;
using Server;
using TMPro;
using UI.Item;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

public class EnemyHP : MonoHelper
{
    private const bool SHOW_DEBUG_UI = false;

    /// <summary>
    /// Set in Awake. Cleared in OnDestroy, or when TrySetEnemyBarActive finds enemyBar missing.
    /// </summary>
    public static EnemyHP Instance;

    [SerializeField] UI.Item.DropItemInfo itemDropObject;
    [SerializeField] BuffBarItem statusEffectItemPrefab;
    [SerializeField] LayoutGroup dropGrid;
    [SerializeField] ScrollRect dropScroll;
    [SerializeField] GameObject enemyBar;
    [SerializeField] CanvasGroup enemyBarCanvasGroup;
    [SerializeField] GameObject enemyHpPanel;
    [SerializeField] GameObject enemyMpPanel;
    [SerializeField] TMP_Text enemyHP;
    [SerializeField] TMP_Text enemyMP;
    [SerializeField] TMP_Text enemyName;
    [SerializeField] Slider hpEnemySlider;
    [SerializeField] Slider mpEnemySlider;
    [SerializeField] TMP_Text dev_status;
    /// <summary>
    /// The last animation state written to dev_status. It starts at int.MinValue, which differs
    /// from the -1 used for no hero, so the first Update writes the text.
    /// </summary>
    private int _lastDevStatusHash = int.MinValue;

    /// <summary>
    /// Above 8 entries the list scrolls vertically, e.g. 6 drops plus 3 skills is 9, which is more
    /// than 8.
    /// </summary>
    private const int MaxBottleVisible = 8;
    private float _curHp;
    private bool _isShow;
    private float _maxHp;
    private bool _showHpBar;
    /// <summary>
    /// Counts drop entries created since the last ClearDropItems. Skill entries are tracked
    /// separately in _spawnedSkillItems.
    /// </summary>
    private int _spawnedDropItemCount;
    private readonly List<GameObject> _spawnedSkillItems = new();
    private EnemyStatus _currentEnemyStatus;
    private HeroIdentity _currentHeroIdentity;
    private PlayerStatus _currentPlayerStatus;
    private float _maxMp;
    private Coroutine _hideHpBarRoutine;
    private Tween _hpBarFadeTween;
    /// <summary>
    /// A hide routine or fade captures this value and acts only if it is still current.
    /// </summary>
    private int _targetPanelVisibilityVersion;
    /// <summary>
    /// A reused buffer, refilled on each RefreshDropItems call.
    /// </summary>
    private readonly List<Assets.Script.Enemy.DropItem.Drop> _sortedDropItems = new();

    /// <summary>
    /// RefreshDropItems falls back to ItemData.instance when this is not injected.
    /// </summary>
    [Inject] public Menu.ItemData ItemsData { get; set; }

    private void Awake()
    {
        Instance = this;

        if (dev_status != null)
        {
            dev_status.gameObject.SetActive(false);
        }

        // Makes sure a CanvasGroup exists for fading and alpha resets. It uses the serialized one
        // first, then one already on enemyBar, and otherwise adds a new one.
        if (enemyBarCanvasGroup == null && enemyBar != null && !enemyBar.TryGetComponent(out enemyBarCanvasGroup))
        {
            enemyBarCanvasGroup = enemyBar.AddComponent<CanvasGroup>();
        }
    }

    /// <summary>
    /// With false, this cancels any pending hide, deactivates the bar and clears all target state
    /// and subscriptions. With true, it activates the bar, drops any player target and subscribes
    /// OnDamageEnemy.
    /// </summary>
    public void ShowHPbar(bool showHp)
    {
        if (!showHp)
        {
            CancelPendingHide();
        }

        var barActivationSucceeded = TrySetEnemyBarActive(showHp);

        if (!showHp)
        {
            ClearTargetState();
            return;
        }

        if (!barActivationSucceeded)
        {
            return;
        }

        UnsubscribePlayerTarget();

        if (GameManager.I?.E == null)
        {
            return;
        }

        // Removing the handler before adding it keeps a single subscription when this is called
        // repeatedly.
        GameManager.I.E.DamageEnemy -= OnDamageEnemy;
        GameManager.I.E.DamageEnemy += OnDamageEnemy;
    }

    /// <summary>
    /// Example: delay 2 and fade 0.5 keep the bar for 2 s, fade it over 0.5 s, then deactivate it
    /// and clear the target, unless a show happens in between. Negative values clamp to 0.
    /// </summary>
    public void HideHPbarDelayed(float delaySeconds, float fadeSeconds)
    {
        CancelPendingHide();

        if (enemyBar == null)
        {
            ClearTargetState();
            return;
        }

        // CancelPendingHide already bumped the version. This bump gives the new hide its own
        // version, which the routine captures.
        _targetPanelVisibilityVersion++;
        var hideVersion = _targetPanelVisibilityVersion;
        _hideHpBarRoutine = StartCoroutine(HideHPbarDelayedRoutine(Mathf.Max(0f, delaySeconds), Mathf.Max(0f, fadeSeconds), hideVersion));
    }

    /// <summary>
    /// Ignores events for any enemy other than the current one. Max values are at least 1, so the
    /// divisions below never divide by zero. Example: hp 30 of 120 shows "30 / 120" and a slider
    /// value of 0.25.
    /// </summary>
    private void OnDamageEnemy(EnemyStatus enemyStatus)
    {
        if (enemyStatus == null || enemyStatus != _currentEnemyStatus)
        {
            return;
        }

        _maxHp = Mathf.Max(1f, enemyStatus.MaxHp);
        _maxMp = Mathf.Max(1f, enemyStatus.MaxMp);
        enemyHP.text = $"{Mathf.Max(0, enemyStatus.status.hp)} / {_maxHp}";
        enemyMP.text = $"{Mathf.Max(0, enemyStatus.status.mp)} / {_maxMp}";
        hpEnemySlider.value = _maxHp > 0f ? enemyStatus.status.hp / _maxHp : 0f;
        mpEnemySlider.value = _maxMp > 0f ? enemyStatus.status.mp / _maxMp : 0f;
    }

    /// <summary>
    /// Null arguments hide the panel. Retargeting the same enemy only refreshes the vitals, and the
    /// drop and skill list is rebuilt only for a new enemy. Live vital updates arrive only while
    /// ShowHPbar(true) keeps OnDamageEnemy subscribed.
    /// </summary>
    public void GetHpTarget(EnemyController enemyControl, EnemyStatus enemyStatus)
    {
        if (enemyControl == null || enemyStatus == null)
        {
            ShowHPbar(false);
            return;
        }

        if (!TrySetEnemyBarActive(true))
        {
            return;
        }

        // Switching to an enemy drops any player target and its UpdateStatus subscription.
        UnsubscribePlayerTarget();

        var sameTarget = _currentEnemyStatus == enemyStatus;
        _currentEnemyStatus = enemyStatus;
        _maxHp = Mathf.Max(1f, enemyStatus.MaxHp);
        SetVitalsVisible(true);
        enemyName.text = $"{enemyStatus.enemyName} {enemyStatus.LevelEnemy}LV";
        OnDamageEnemy(enemyStatus);

        if (!sameTarget)
        {
            ClearDropItems();
            ClearSkillItems();
            // Skills are built first, so RefreshDropItems can count them when deciding whether the
            // list is visible.
            RefreshSkillItems(enemyControl);
            RefreshDropItems(enemyControl, enemyStatus);
        }

        if (dropScroll != null)
        {
            // Recomputed from drops and skills together, which overrides the drops-only value set
            // inside RefreshDropItems.
            dropScroll.vertical = _spawnedDropItemCount + _spawnedSkillItems.Count > MaxBottleVisible;
        }
    }

    /// <summary>
    /// For a new hero, ShowHPbar(false) first clears any enemy state and the earlier player
    /// subscription, then this subscribes once. Repeated calls for the same hero add no handler.
    /// </summary>
    public void GetHpPlayerTarget(HeroIdentity heroIdentity)
    {
        if (heroIdentity == null || heroIdentity.PlayerStatus == null)
        {
            ShowHPbar(false);
            return;
        }

        // Re-subscribe only when switching to a new player target
        if (_currentHeroIdentity != heroIdentity)
        {
            // This also deactivates the bar, which TrySetEnemyBarActive(true) below turns back on.
            ShowHPbar(false);

            _currentHeroIdentity = heroIdentity;
            _currentPlayerStatus = heroIdentity.PlayerStatus;

            if (GameManager.I?.E != null)
            {
                GameManager.I.E.UpdateStatus += RefreshPlayerTargetVitals;
            }
        }

        if (!TrySetEnemyBarActive(true))
        {
            // Without a bar, the subscription just made is undone.
            UnsubscribePlayerTarget();
            return;
        }

        // Falls back to the GameObject's name when PlayerName is blank.
        enemyName.text = string.IsNullOrWhiteSpace(heroIdentity.PlayerName) ? heroIdentity.name : heroIdentity.PlayerName;
        ClearDropItems();
        ClearSkillItems();
        // The HP/MP panels stay hidden for players, although their texts are still refreshed
        // below.
        SetVitalsVisible(false);
        SetDropItemsVisible(false);

        if (dropScroll != null)
        {
            dropScroll.vertical = false;
        }

        RefreshPlayerTargetVitals();
    }

    /// <summary>
    /// Clamps current values into 0..max. Example: hp 150 with hpMax 100 shows "100 / 100" and a
    /// slider value of 1. An mpMax of 0 gives an MP slider value of 0 instead of dividing.
    /// </summary>
    private void RefreshPlayerTargetVitals()
    {
        if (_currentPlayerStatus == null)
        {
            return;
        }

        var maxHp = Mathf.Max(1, _currentPlayerStatus.hpMax);
        var maxMp = Mathf.Max(0, _currentPlayerStatus.mpMax);
        var currentHp = Mathf.Clamp(_currentPlayerStatus.statusCal.hp, 0, maxHp);
        var currentMp = Mathf.Clamp(_currentPlayerStatus.statusCal.mp, 0, maxMp);

        enemyHP.text = $"{currentHp} / {maxHp}";
        enemyMP.text = $"{currentMp} / {maxMp}";
        hpEnemySlider.value = (float)currentHp / maxHp;
        mpEnemySlider.value = maxMp > 0 ? (float)currentMp / maxMp : 0f;
    }

    private void UnsubscribePlayerTarget()
    {
        if (GameManager.I?.E != null)
        {
            GameManager.I.E.UpdateStatus -= RefreshPlayerTargetVitals;
        }

        _currentHeroIdentity = null;
        _currentPlayerStatus = null;
    }

    private void RefreshDropItems(EnemyController enemyControl, EnemyStatus enemyStatus)
    {
        // When a prerequisite is missing, list visibility depends only on the skill entries.
        if (itemDropObject == null || dropGrid == null || dropScroll == null)
        {
            SetDropItemsVisible(_spawnedSkillItems.Count > 0);
            return;
        }

        var dropItem = enemyControl.DropItem;
        var dropItems = dropItem != null ? dropItem.item_Drop_List : null;

        if (dropItems == null || dropItems.Count == 0)
        {
            dropScroll.vertical = false;
            SetDropItemsVisible(_spawnedSkillItems.Count > 0);
            return;
        }

        // The injected data is preferred over the static instance.
        var itemData = ItemsData != null ? ItemsData : ItemData.instance;
        if (itemData == null)
        {
            dropScroll.vertical = false;
            SetDropItemsVisible(_spawnedSkillItems.Count > 0);
            return;
        }

        _sortedDropItems.Clear();
        for (var i = 0; i < dropItems.Count; i++)
        {
            var drop = dropItems[i];
            if (drop != null)
            {
                _sortedDropItems.Add(drop);
            }
        }

        // Drops are shown in ascending item_id order. Null drops were filtered out above.
        _sortedDropItems.Sort((left, right) => left.item_id.CompareTo(right.item_id));

        var visibleDropCount = 0;
        for (var i = 0; i < _sortedDropItems.Count; i++)
        {
            var drop = _sortedDropItems[i];
            var item = itemData.Get_Item(drop.item_id);

            if (item == null)
            {
                // Ids with no item data are skipped and not counted.
                continue;
            }

            var itemInfo = UnityProxy.Instantiate(itemDropObject, dropGrid.transform, false);
            if (itemInfo == null)
            {
                continue;
            }

            itemInfo.name = drop.item_id.ToString();
            visibleDropCount++;
            // This field accumulates across calls, while visibleDropCount covers this call only.
            // GetHpTarget clears first, so the two agree there.
            _spawnedDropItemCount++;

            if (drop.item_id == Game.Bag.BagInventoryHelper.CurrencyItemId)
            {
                // The currency item shows a min–max range derived from the enemy's level and grade
                // instead of a drop percent.
                Assets.Script.Game.GameHelper.CalculateBaseAdenaRange(enemyStatus.LevelEnemy, enemyStatus.monsterGrade, out var minAdenaDrop, out var maxAdenaDrop);
                itemInfo.Initialized(item, minAdenaDrop, maxAdenaDrop);
            }
            else
            {
                itemInfo.Initialized(item, drop.percentDrop * 1f);
            }
        }

        // Counts drops only here. GetHpTarget then recomputes with skills included.
        dropScroll.vertical = visibleDropCount > MaxBottleVisible;
        SetDropItemsVisible(visibleDropCount + _spawnedSkillItems.Count > 0);
    }

    /// <summary>
    /// Unsubscribes both event handlers, forgets both targets and destroys the grid entries. It
    /// does not change bar visibility.
    /// </summary>
    private void ClearTargetState()
    {
        if (GameManager.I?.E != null)
        {
            GameManager.I.E.DamageEnemy -= OnDamageEnemy;
        }
        UnsubscribePlayerTarget();

        _currentEnemyStatus = null;
        ClearDropItems();
        ClearSkillItems();
    }

    /// <summary>
    /// Returns false only when enemyBar is missing, and then clears Instance if it points here.
    /// Showing cancels any pending hide and restores full alpha.
    /// </summary>
    private bool TrySetEnemyBarActive(bool showHp)
    {
        if (enemyBar == null)
        {
            if (Instance == this)
            {
                Instance = null;
            }

            return false;
        }

        if (showHp)
        {
            CancelPendingHide();
            enemyBar.SetActive(true);
            if (enemyBarCanvasGroup != null)
            {
                enemyBarCanvasGroup.alpha = 1f;
            }
            return true;
        }

        enemyBar.SetActive(false);
        return true;
    }

    /// <summary>
    /// The version is rechecked after the wait. Without a CanvasGroup the hide finishes at once.
    /// The fade uses DOTween's default update, which Time.timeScale affects, like WaitForSeconds.
    /// </summary>
    private IEnumerator HideHPbarDelayedRoutine(float delaySeconds, float fadeSeconds, int hideVersion)
    {
        if (delaySeconds > 0f)
        {
            yield return new WaitForSeconds(delaySeconds);
        }

        if (hideVersion != _targetPanelVisibilityVersion)
        {
            yield break;
        }

        if (enemyBarCanvasGroup == null)
        {
            FinishHideHpBar(hideVersion);
            yield break;
        }

        // Kills any leftover fade before starting a new one.
        _hpBarFadeTween?.Kill();
        _hpBarFadeTween = enemyBarCanvasGroup
            .DOFade(0f, fadeSeconds)
            .SetUpdate(false)
            .OnComplete(() => FinishHideHpBar(hideVersion));
    }

    /// <summary>
    /// Checked again because a show can bump the version while the fade runs.
    /// </summary>
    private void FinishHideHpBar(int hideVersion)
    {
        if (hideVersion != _targetPanelVisibilityVersion)
        {
            return;
        }

        _hpBarFadeTween = null;
        _hideHpBarRoutine = null;
        TrySetEnemyBarActive(false);
        ClearTargetState();
    }

    /// <summary>
    /// Bumping the version invalidates any routine or tween callback still in flight. Alpha returns
    /// to 1, so a partly faded bar becomes opaque.
    /// </summary>
    private void CancelPendingHide()
    {
        _targetPanelVisibilityVersion++;

        if (_hideHpBarRoutine != null)
        {
            StopCoroutine(_hideHpBarRoutine);
            _hideHpBarRoutine = null;
        }

        if (_hpBarFadeTween != null)
        {
            _hpBarFadeTween.Kill();
            _hpBarFadeTween = null;
        }

        if (enemyBarCanvasGroup != null)
        {
            enemyBarCanvasGroup.alpha = 1f;
        }
    }

    /// <summary>
    /// Destroys every child of dropGrid, and skill entries live there too.
    /// </summary>
    private void ClearDropItems()
    {
        _sortedDropItems.Clear();
        _spawnedDropItemCount = 0;

        if (dropGrid == null)
        {
            return;
        }

        foreach (Transform child in dropGrid.transform)
        {
            if (child == null) continue;
            UnityProxy.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Adds one entry for each enabled support skill that TryGetSupportSkill resolves.
    /// </summary>
    private void RefreshSkillItems(EnemyController enemyController)
    {
        ClearSkillItems();

        if (dropGrid == null || statusEffectItemPrefab == null || enemyController == null)
        {
            SetDropItemsVisible(_spawnedDropItemCount > 0);
            return;
        }

        // During scene/menu teardown the game controller can still poke at this view
        // after Scope is null. Avoid instantiating into a dead DI state.
        if (MonoHelper.Scope == null || !gameObject.activeInHierarchy)
        {
            SetDropItemsVisible(_spawnedDropItemCount > 0);
            return;
        }

        var supportSkills = enemyController.SupportSkills;
        for (var i = 0; i < supportSkills.Count; i++)
        {
            var supportSkillEntry = supportSkills[i];
            if (supportSkillEntry == null || !supportSkillEntry.Enabled)
            {
                continue;
            }

            if (!enemyController.TryGetSupportSkill(supportSkillEntry, out var supportSkill, out _))
            {
                continue;
            }

            var skillItem = UnityProxy.Instantiate(statusEffectItemPrefab, dropGrid.transform, false);
            if (skillItem == null)
            {
                continue;
            }

            _spawnedSkillItems.Add(skillItem.gameObject);
            skillItem.InitializeSkill(supportSkill);
        }

        SetDropItemsVisible(_spawnedDropItemCount + _spawnedSkillItems.Count > 0);
    }

    private void SetVitalsVisible(bool isVisible)
    {
        SetPanelVisible(enemyHpPanel, isVisible);
        SetPanelVisible(enemyMpPanel, isVisible);
    }

    private void SetDropItemsVisible(bool isVisible)
    {
        SetPanelVisible(dropScroll != null ? dropScroll.gameObject : null, isVisible);
    }

    /// <summary>
    /// Null panels are ignored, and SetActive is called only when the state changes.
    /// </summary>
    private static void SetPanelVisible(GameObject panel, bool isVisible)
    {
        if (panel != null)
        {
            if (panel.activeSelf != isVisible)
                panel.SetActive(isVisible);
        }
    }

    private void ClearSkillItems()
    {
        for (var i = 0; i < _spawnedSkillItems.Count; i++)
        {
            var skillItem = _spawnedSkillItems[i];
            if (skillItem != null)
            {
                UnityProxy.Destroy(skillItem);
            }
        }

        _spawnedSkillItems.Clear();
    }

    /// <summary>
    /// Rewrites dev_status only when the hero's animation state changes. No hero maps to -1 and
    /// empty text. Awake deactivates dev_status, so the text is not visible unless it is enabled
    /// elsewhere.
    /// </summary>
    private void Update()
    {
        if (dev_status == null) return;

        var hc = GameManager.I?.HeroController;
        var hash = hc != null ? (int)hc.CtrlAnimState : -1;
        if (hash == _lastDevStatusHash) return;

        _lastDevStatusHash = hash;
        dev_status.text = hc != null ? hc.CtrlAnimState.ToString() : string.Empty;
    }

    /// <summary>
    /// Clears Instance only if it still points here, and unsubscribes both handlers.
    /// </summary>
    private void OnDestroy()
    {
        _hpBarFadeTween?.Kill();

        if (Instance == this)
        {
            Instance = null;
        }

        if (GameManager.I?.E == null)
        {
            return;
        }

        GameManager.I.E.DamageEnemy -= OnDamageEnemy;
        GameManager.I.E.UpdateStatus -= RefreshPlayerTargetVitals;
    }
}
