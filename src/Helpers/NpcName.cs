/*
 * Drives the floating name plate above a character: it picks the displayed name, fills in a
 * subtitle and an info marker, and keeps their colour and alpha up to date. The name is a
 * localized NPC name, an enemy name framed by relation signs, the controller's name, or a
 * networked player name. Start resolves parent components, sets the name, waits for GameManager.I,
 * then subscribes to its event hub so that status, hero and quest changes refresh the colour and
 * markers; OnDestroy removes the same handlers. LateUpdate polls each frame for a HeroIdentity
 * name until one is applied, and on a throttled interval reapplies the PvP colour and the distance
 * fade. Selection highlighting and enemy death both block the level-based enemy colouring, and
 * death also stops fading and highlighting.
 */
using System;
using System.Collections.Generic;
using Assets.Script.Game;
using Game;
using Game.Controller;
using Helpers;
using Cysharp.Threading.Tasks;
using UnityEngine;
using DG.Tweening;
using TMPro;
using Server;
using EnemyHelper = Enemy.EnemyHelper;
using Object = UnityEngine.Object;
using Enemy;
using NorroVel.Localizations;
using Npc;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
namespace Helpers
{
    public class NpcName : MonoBehaviour
    {
        /// <summary>
        /// Default seconds between PvP-colour and fade refreshes, so these run about six to seven
        /// times a second rather than every frame.
        /// </summary>
        private const float DefaultVisualsUpdateInterval = 0.15f;
        /// <summary>
        /// Serves both as the minimum refresh interval in seconds and as the alpha change below
        /// which a text colour is left unchanged.
        /// </summary>
        private const float AlphaEpsilon = 0.01f;
        private const string SOCIAL_SIGN_UNICODE = "\uE001";
        private const string AGGRESSIVE_SIGN_UNICODE = "\uE002";
        /// <summary>
        /// Rich-text sprite tags that ResolveRelationSign puts in place of the matching escape
        /// constants above, so TextMeshPro draws a sprite instead of the raw character.
        /// </summary>
        private const string SOCIAL_SIGN_SPRITE_TAG = "<sprite name=\"TMP_Atlas_multiple_0\">";
        private const string AGGRESSIVE_SIGN_SPRITE_TAG = "<sprite name=\"TMP_Atlas_multiple_2\">";
        [Header("Text Info Pattern")]
        [SerializeField] private string agrSign;
        [SerializeField] private string socialSign;
        [SerializeField] private string infoSign;
        [SerializeField] private string questSign;
        [SerializeField] private string trainerSkillSign;
        [Header("Title")]
        [SerializeField] private EnemyStatus enemyStatus;
        [SerializeField] private EnemyController enemyController;
        [SerializeField] private PlayerStatus playerStatus;
        
        [Header("Text Fields")]
        [SerializeField] private TMP_Text text;
        [SerializeField] private TMP_Text subTitleText;
        [SerializeField] private TMP_Text infoText;
        /// <summary>
        /// Outline colour used while the plate is selected; only its RGB is used, because the alpha
        /// is taken from the outline saved before selection.
        /// </summary>
        [SerializeField] private Color32 selectColor;
        
        [Header("Distance Fade")]
        [SerializeField] private float fadeStartDistance = 14.0f;
        [SerializeField] private float fadeEndDistance = 20.0f;
        [SerializeField] private float visualsUpdateInterval = DefaultVisualsUpdateInterval;

        [SerializeField, FormerlySerializedAs("npcSetup")] private NpcController npcController;
        private AController _controller;
        private bool _isDead;
        /// <summary>
        /// Selection state: the flag guards the saved outline colour so that repeated
        /// ApplySelectionColor calls keep the original colour rather than saving the highlight
        /// colour.
        /// </summary>
        private bool _isSelectionHighlighted;
        private Color _outlineColorBeforeSelection;
        /// <summary>
        /// Unscaled time after which LateUpdate next refreshes colour and fade.
        /// </summary>
        private float _nextVisualsUpdateTime;
        /// <summary>
        /// Squared fade distances cached by CacheFadeDistances so the common in-range and
        /// out-of-range cases avoid a square root.
        /// </summary>
        private float _fadeStartDistanceSqr;
        private float _fadeEndDistanceSqr;

        /// <summary>
        /// Subtitle shown for each NPC type; several types share a title, and any type missing here
        /// leaves the subtitle text as it was.
        /// </summary>
        private static readonly Dictionary<NpcController.NpcType, string> NpcTypeToTitle = new()
        {
            { NpcController.NpcType.RegularNpc, "Quest" },
            { NpcController.NpcType.ShopKeeper, "Trader" },
            { NpcController.NpcType.QuestNpc, "Quest" },
            { NpcController.NpcType.Buyer, "Trader" },
            { NpcController.NpcType.Teleport, "Gatekeeper" },
            { NpcController.NpcType.Trainer, "Skill Trainer" },
            { NpcController.NpcType.Trader, "Trader" },
            { NpcController.NpcType.MagicTrader, "Magic Trader" },
            { NpcController.NpcType.Blacksmith, "Blacksmith" },
            { NpcController.NpcType.Guard, "Guard" },
            { NpcController.NpcType.Captain, "Skill Trainer" },
            { NpcController.NpcType.ArmorTrader, "Armor Trader" },
            { NpcController.NpcType.WeaponTrader, "Weapon Trader" },
            { NpcController.NpcType.WarehouseKeeper, "WarehouseKeeper" },
            { NpcController.NpcType.Skipper, "Skipper" }
        };
        /// <summary>
        /// Identity lookup state: the parent HeroIdentity is searched for at most every 0.25 s, and
        /// once a non-empty player name has been applied, polling stops for good.
        /// </summary>
        private HeroIdentity _identity;
        private bool _nameApplied;
        private float _nextIdentityResolveTime;

        private void Awake()
        {
            AdjustScaleRelativeToParent();
            CacheFadeDistances();
        }

        private void OnValidate()
        {
            CacheFadeDistances();
        }

        /// <summary>
        /// The order matters: _controller and InitComponents must be set before SetupName, which
        /// reads them, and handlers are attached only after GameManager.I exists. The token from
        /// GetCancellationTokenOnDestroy ends both awaits if the object is destroyed first.
        /// </summary>
        private async void Start()
        {
            try
            {
                var ct = this.GetCancellationTokenOnDestroy();
                _controller = GetComponentInParent<AController>();

                InitComponents();

                SetupName();

                // SetupName may already have deactivated the object for a dead enemy, in which
                // case no handlers are subscribed.
                if (!gameObject.activeInHierarchy)
                    return;

                await UniTask.WaitUntil(() => GameManager.I != null, cancellationToken: ct);

                if (_controller == null || text == null)
                    return;

                GameManager.I.E.ChangePlayerStatus += ChangeEnemyColor;
                GameManager.I.E.ChangePlayerStatus += UpdateNpcInfoText;
                GameManager.I.E.ChangeHeroes += SetupName;
                GameManager.I.E.ChangeHeroes += UpdateNpcInfoText;
                GameManager.I.E.ChangeQuestStatus += UpdateNpcInfoText;
                GameManager.I.E.ChangeQuestNpcMarkers += UpdateNpcInfoText;
                GameManager.I.E.UpdateStatus += UpdateNpcInfoText;
                GameManager.I.E.LoadPlayerStatus += UpdateNpcInfoText;
                GameManager.I.E.QuestPlayerLoaded += OnQuestPlayerLoaded;
                SetupSubTitle();
                UpdateNpcInfoText();
                text.color = Color.white;
                ChangeEnemyColor();

                // Sprite sub-meshes are refreshed only after the first frame's late update, once
                // TextMeshPro has built the text containing the sprite tags.
                await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, ct);
                InitializeSpriteSubMeshes();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
            }
        }

        private void LateUpdate()
        {
            // Name polling runs every frame; everything below is throttled to
            // visualsUpdateInterval, clamped to at least 0.01 s.
            NameUpdate();

            if (Time.unscaledTime < _nextVisualsUpdateTime)
                return;

            _nextVisualsUpdateTime = Time.unscaledTime + Mathf.Max(AlphaEpsilon, visualsUpdateInterval);

            UpdatePlayerPvpColor();
            UpdateDistanceFade();
        }

        /// <summary>
        /// Reapplies the identity's PvP name colour while keeping the current alpha, so the
        /// distance fade is not undone; the colour is assigned only when it differs.
        /// </summary>
        private void UpdatePlayerPvpColor()
        {
            if (_identity == null || text == null)
                return;

            var pvpColor = _identity.PvpNameColor;
            pvpColor.a = text.color.a;

            if (text.color != pvpColor)
                text.color = pvpColor;
        }

        /// <summary>
        /// Returns early once a name has been applied. Until then it retries the parent
        /// HeroIdentity lookup every 0.25 s and waits for PlayerName to become non-empty before
        /// copying it into the text.
        /// </summary>
        private void NameUpdate()
        {
            if (_nameApplied)
                return;

            if (_identity == null && Time.unscaledTime >= _nextIdentityResolveTime)
            {
                _identity = GetComponentInParent<HeroIdentity>();
                _nextIdentityResolveTime = Time.unscaledTime + 0.25f;
            }

            if (_identity == null)
                return;

            if (!string.IsNullOrEmpty(_identity.PlayerName))
            {
                SetNetworkName(_identity.PlayerName);
                _nameApplied = true;
            }
        }

        /// <summary>
        /// Forces a mesh rebuild so that sprite sub-meshes exist, then toggles each one off and on
        /// so its OnDisable/OnEnable run again, and makes sure its renderer is enabled.
        /// </summary>
        private void InitializeSpriteSubMeshes()
        {
            if (text == null || !text.isActiveAndEnabled)
                return;

            text.ForceMeshUpdate(false, true);
            var subMeshes = text.GetComponentsInChildren<TMP_SubMesh>(true);
            foreach (var subMesh in subMeshes)
            {
                subMesh.enabled = false;
                subMesh.enabled = true;
                subMesh.renderer.enabled = true;
            }
        }

        public void SetNetworkName(string npcName)
        {
            text.text = npcName;
        }

        /// <summary>
        /// The first call saves the current outline colour; later calls only reapply the highlight.
        /// Example: saved outline alpha 0.5 with selectColor alpha 1 gives a highlight outline with
        /// alpha 0.5.
        /// </summary>
        public void ApplySelectionColor()
        {
            if (text == null || _isDead)
                return;

            if (!_isSelectionHighlighted)
            {
                _outlineColorBeforeSelection = text.outlineColor;
                _isSelectionHighlighted = true;
            }

            var selectionColor = (Color)selectColor;
            selectionColor.a = _outlineColorBeforeSelection.a;
            text.outlineColor = selectionColor;
        }

        /// <summary>
        /// Does nothing unless ApplySelectionColor is in effect; it puts back the saved outline and
        /// clears the flag, which lets ChangeEnemyColor run again.
        /// </summary>
        public void RestoreSelectionColor()
        {
            if (!_isSelectionHighlighted || text == null)
                return;

            text.outlineColor = _outlineColorBeforeSelection;
            _isSelectionHighlighted = false;
        }

        /// <summary>
        /// Removes each handler that Start added, plus the death handler, so the event hub and the
        /// enemy keep no references to this destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (GameManager.I)
            {
                GameManager.I.E.ChangePlayerStatus -= ChangeEnemyColor;
                GameManager.I.E.ChangePlayerStatus -= UpdateNpcInfoText;
                GameManager.I.E.ChangeHeroes -= SetupName;
                GameManager.I.E.ChangeHeroes -= UpdateNpcInfoText;
                GameManager.I.E.ChangeQuestStatus -= UpdateNpcInfoText;
                GameManager.I.E.ChangeQuestNpcMarkers -= UpdateNpcInfoText;
                GameManager.I.E.UpdateStatus -= UpdateNpcInfoText;
                GameManager.I.E.LoadPlayerStatus -= UpdateNpcInfoText;
                GameManager.I.E.QuestPlayerLoaded -= OnQuestPlayerLoaded;
            }

            if (enemyController != null)
                enemyController.OnDeath -= OnEnemyDeathHandler;
        }

        /// <summary>
        /// Fields set in the inspector take priority. A PlayerStatus is looked up only when there
        /// is no EnemyStatus, and an EnemyController only for enemies.
        /// </summary>
        private void InitComponents()
        {
            if (enemyStatus == null)
                enemyStatus = GetComponentInParent<EnemyStatus>();

            if (enemyStatus == null && playerStatus == null)
                playerStatus = GetComponentInParent<PlayerStatus>();

            if (enemyStatus != null && enemyController == null)
                enemyController = GetComponentInParent<EnemyController>();
        }

        /// <summary>
        /// Also runs on every ChangeHeroes event; the Unity null check stops it on a destroyed
        /// component. NPCs with an Id above 0 get the localized key npc_{Id}_name, for example
        /// npc_12_name. Enemies get their own name and subtitle, and anything else falls back to
        /// the controller's Name.
        /// </summary>
        private void SetupName()
        {
            if (this == null || gameObject == null)
                return;

            var controller = GetComponentInParent<AController>();
            var isNpc = controller is NpcController && controller.Id > 0;

            if (isNpc)
                text.text = LocalizationManager.TranslateKey($"npc_{controller.Id}_name", false);

            if (enemyStatus != null && enemyController != null)
            {
                SetupEnemyNameAndSubtitle();

                if (enemyController.ctrlAnimState == ControlAnimationState.Death)
                {
                    OnEnemyDeathHandler(enemyController);
                    return;
                }

                // Removing before adding keeps a single death subscription, even though SetupName
                // runs again on each ChangeHeroes event.
                enemyController.OnDeath -= OnEnemyDeathHandler;
                enemyController.OnDeath += OnEnemyDeathHandler;

                return;
            }

            if (_controller != null && !isNpc)
            {
                text.text = _controller.Name;
            }
        }
        
        /// <summary>
        /// Natural enemies are framed by the social sign and all others by the aggressive sign,
        /// placed on both sides of the name. The grade picks the subtitle, Normal clears it, and a
        /// grade outside the listed ones throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetupEnemyNameAndSubtitle()
        {
            var aggrSign = enemyController.nature == EnemyHelper.EnemyNature.Natural ? ResolveRelationSign(socialSign) : ResolveRelationSign(agrSign);
            text.SetText($"{aggrSign}{enemyStatus.enemyName}{aggrSign}");

            subTitleText.text = enemyStatus.monsterGrade switch
            {
                EnemyHelper.MonsterGrade.Normal => string.Empty,
                EnemyHelper.MonsterGrade.X2 => "X2",
                EnemyHelper.MonsterGrade.X4 => "X4",
                EnemyHelper.MonsterGrade.Leader => "Leader",
                EnemyHelper.MonsterGrade.RaidBoss => "RaidBoss",
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// Replaces either escape constant with its sprite tag; any other inspector value,
        /// including empty, passes through unchanged.
        /// </summary>
        private static string ResolveRelationSign(string sign)
        {
            return sign switch
            {
                SOCIAL_SIGN_UNICODE => SOCIAL_SIGN_SPRITE_TAG,
                AGGRESSIVE_SIGN_UNICODE => AGGRESSIVE_SIGN_SPRITE_TAG,
                _ => sign
            };
        }

        private void SetupSubTitle()
        {
            if (npcController == null)
                return;

            if (NpcTypeToTitle.TryGetValue(npcController.npcSubType, out var title))
            {
                subTitleText.text = title;
                return;
            }
        }

        private void OnQuestPlayerLoaded()
        {
            UpdateNpcInfoText();
        }

        /// <summary>
        /// The quest marker takes priority over the trainer marker; with no NPC controller, or
        /// neither marker, the info text is cleared.
        /// </summary>
        private void UpdateNpcInfoText()
        {
            if (infoText == null)
                return;

            if (npcController == null)
            {
                infoText.text = string.Empty;
                return;
            }

            if (npcController.ShouldShowQuestMarker())
            {
                infoText.text = questSign;
                return;
            }

            infoText.text = npcController.ShouldShowTrainerSkillMarker()
                ? GetTrainerSkillSign()
                : string.Empty;
        }

        /// <summary>
        /// Falls back to infoSign when no trainer-specific sign is set in the inspector.
        /// </summary>
        private string GetTrainerSkillSign()
        {
            if (!string.IsNullOrEmpty(trainerSkillSign))
                return trainerSkillSign;

            return infoSign;
        }


        private void ChangeEnemyColor()
        {
            if (text == null || _isDead || _isSelectionHighlighted)
                return;

            // A level of 0 or less means no player is loaded yet, so the colour is left as it is.
            int playerLevel = GameManager.I.PlayerStatus.status.lv;
            // GetMobNameColor compares the player's level with the enemy's; the current alpha is
            // kept, converted to a byte, so that fading is not reset.
            if (enemyStatus && playerLevel > 0)
            {
                var targetColor = Assets.Script.Game.GameHelper.GetMobNameColor(playerLevel, enemyStatus.LevelEnemy);
                targetColor.a = (byte)(Mathf.Clamp01(text.color.a) * 255f);
                text.color = targetColor;
            }
        }


        /// <summary>
        /// Runs only once: it sets _isDead, which blocks colouring, highlighting and fading, and
        /// deactivates the plate, which also stops LateUpdate.
        /// </summary>
        private void OnEnemyDeathHandler(EnemyController _)
        {
            if (_isDead)
                return;

            _isDead = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Cancels the parent's scale so the plate keeps its own size, with each axis at least
        /// 0.35; it expects a parent transform. Example: local 1 under parent 2 gives 0.5, and
        /// under parent 4 gives 0.25, raised to 0.35.
        /// </summary>
        private void AdjustScaleRelativeToParent()
        {
            Vector3 parentScale = transform.parent.localScale;
            Vector3 localScale = transform.localScale;

            var x = Mathf.Max(0.35f, localScale.x / parentScale.x);
            var y = Mathf.Max(0.35f, localScale.y / parentScale.y);
            var z = Mathf.Max(0.35f, localScale.z / parentScale.z);
            transform.localScale = new Vector3(x, y, z);
        }

        /// <summary>
        /// Distance is measured from GameManager.I's transform. Example with 14 and 20: a distance
        /// of 17 (squared 289, between 196 and 400) gives 1 - 3/6 = 0.5. A distance of 20 or more
        /// gives 0, and one of 14 or less gives 1.
        /// </summary>
        private void UpdateDistanceFade()
        {
            if (_isDead || text == null || GameManager.I == null)
                return;

            var cameraTransform = GameManager.I?.transform;
            if (cameraTransform == null)
                return;

            var toCamera = cameraTransform.position - transform.position;
            var distanceSqr = toCamera.sqrMagnitude;

            var targetAlpha = 1f;
            if (distanceSqr >= _fadeEndDistanceSqr)
            {
                targetAlpha = 0f;
            }
            else if (distanceSqr > _fadeStartDistanceSqr)
            {
                var distance = Mathf.Sqrt(distanceSqr);
                targetAlpha = 1f - ((distance - fadeStartDistance) / (fadeEndDistance - fadeStartDistance));
            }

            SetTextAlpha(text, targetAlpha);
            SetTextAlpha(subTitleText, targetAlpha);
            SetTextAlpha(infoText, targetAlpha);
        }

        /// <summary>
        /// Also runs from OnValidate, so inspector edits re-clamp the values. Start is kept at 0 or
        /// more and end at least 0.01 past start, so the fade divisor is never zero; for example,
        /// start 14 and end 10 becomes end 14.01.
        /// </summary>
        private void CacheFadeDistances()
        {
            fadeStartDistance = Mathf.Max(0f, fadeStartDistance);
            fadeEndDistance = Mathf.Max(fadeStartDistance + AlphaEpsilon, fadeEndDistance);
            _fadeStartDistanceSqr = fadeStartDistance * fadeStartDistance;
            _fadeEndDistanceSqr = fadeEndDistance * fadeEndDistance;
        }

        /// <summary>
        /// Skips null fields and leaves the colour alone when the change is 0.01 or less, so small
        /// changes do not reassign the colour.
        /// </summary>
        private void SetTextAlpha(TMP_Text tmpText, float alpha)
        {
            if (tmpText == null)
                return;

            var color = tmpText.color;
            if (Mathf.Abs(color.a - alpha) <= AlphaEpsilon)
                return;

            color.a = alpha;
            tmpText.color = color;
        }
    }
}
