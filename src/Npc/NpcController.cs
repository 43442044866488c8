/*
 * Drives an NPC the player can talk to. Dependencies are injected in Awake, then Start waits until
 * GameManager.I exists and reports a HeroController before Init fixes the object's tag and layer.
 * CallDialogBox plays a sound and marks the NPC's quest contacts as seen. It then opens either the
 * quest window, when QuestCatalog lists quests for this NPC at the player's level, or the screen
 * chosen by npcType, and after 0.3 s resets the hero's state. ShouldShowQuestMarker and
 * ShouldShowTrainerSkillMarker report whether a marker belongs above the NPC.
 */
using System;
using System.Collections.Generic;
using Client.VContainer;
using Cysharp.Threading.Tasks;
using Game;
using Game.Controller;
using Game.Locations;
using Game.Quest;
using Player.Controller.HeroController;
using Player.Controller.PlayerSkill;
using PurrNet.Packing;
using Sound;
using UnityEngine;
using VContainer;
using VContainer.Unity;


namespace Npc
{
    public class NpcController : AController
    {
        /// <summary>
        /// Teleport option set in the inspector; PurrEquals lets PurrNet compare two settings field
        /// by field, with Type compared through PurrEquality.
        /// </summary>
        [Serializable]
        public class TeleportBoxSetting : IPurrEquatable<TeleportBoxSetting>
        {
            public int IdCurrency;
            public bool isPremiumPort;
            public TeleportType Type;
            public int Price;
            
            public bool PurrEquals(TeleportBoxSetting other)
            {
                return other.IdCurrency == IdCurrency &&
                       other.isPremiumPort == isPremiumPort &&
                       PurrEquality<TeleportType>.Equals(other.Type, Type) &&
                       other.Price == Price;
            }
        }
        
        /// <summary>
        /// Values are fixed ints, as the trailing comments show, and Unity stores a serialized enum
        /// as its int. Inserting a member would therefore shift every later value saved in scenes
        /// and prefabs.
        /// </summary>
        public enum NpcType : int
        {
            RegularNpc,    // 0
            ShopKeeper,    // 1
            QuestNpc,      // 2
            SaveNpc,       // 3
            Buyer,         // 4
            Teleport,      // 5
            Trainer,       // 6
            Trader,        // 7
            MagicTrader,   // 8
            Blacksmith,    // 9
            Guard,         // 10
            Captain,       // 11
            ArmorTrader,   // 12
            WeaponTrader,  // 13
            WarehouseKeeper, // 14
            Skipper        // 15
        }
        
        public Texture2D npcFace;
        public NpcType npcType;
        /// <summary>
        /// For a Blacksmith, a sub type of QuestNpc makes CallNextCommand open the potions crafter
        /// instead of the regular crafter.
        /// </summary>
        public NpcType npcSubType;
        [HideInInspector] public int sizeTeleport;

        public List<TeleportBoxSetting> teleportSetting = new ();
        /// <summary>
        /// Filled by InjectScope in Awake and may stay null; every method here that uses these
        /// services checks for null first, then does nothing or returns false.
        /// </summary>
        [VContainer.Inject] public QuestCatalog QuestCatalog { get; set; }
        [VContainer.Inject] public QuestProgressService QuestProgressService { get; set; }
        [VContainer.Inject] public QuestNpcMarkerService QuestNpcMarkerService { get; set; }

        /// <summary>
        /// Stored while polling in WaitForHeroControllerAsync; EnableMovePlayer uses ?. so an
        /// interaction before it is found does not throw.
        /// </summary>
        private HeroController _playerControl;
        /// <summary>
        /// Re-entry guard, true from CallDialogBox until HandleInteraction's finally block, so
        /// repeated clicks during an interaction are ignored.
        /// </summary>
        private bool _dialogInProgress;
        
        public string defaultNpcDialog = "quest_info_default";
        /// <summary>
        /// Cap for the four base attributes in HasTrainerBaseSkillAvailable; zero or a negative
        /// value turns that check off.
        /// </summary>
        public int trainerBaseSkillMaxLevel = 999;

        private void Awake()
        {
            // Injection happens here, before Start, so the services are set by the time Init and
            // any interaction run.
            this.InjectScope(MonoHelper.Scope);
        }

        private async void Start()
        {
            try
            {
                // The token is cancelled when this object is destroyed, which ends the waits with
                // OperationCanceledException, swallowed below.
                var cancellationToken = this.GetCancellationTokenOnDestroy();
                await WaitForHeroControllerAsync(cancellationToken);
                // Unity's == null is true for a destroyed object, so Init is skipped if the NPC
                // was destroyed during the wait.
                if (this == null)
                    return;

                Init();
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Polls once per Update, first for GameManager.I and then for its HeroController. The
        /// second predicate stores the value in _playerControl on every poll and finishes when that
        /// value converts to true.
        /// </summary>
        private async UniTask WaitForHeroControllerAsync(System.Threading.CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(
                () => GameManager.I != null,
                PlayerLoopTiming.Update,
                cancellationToken);

            await UniTask.WaitUntil(() =>
            {
                _playerControl = GameManager.I.HeroController;
                return _playerControl;
            }, PlayerLoopTiming.Update, cancellationToken);
        }
        
        private void Init()
        {
            // The tag is forced to Npc and the layer to 13 on every start, whatever the prefab
            // had.
            if (!CompareTag("Npc"))
                tag = "Npc";
            
            if(gameObject.layer!= 13)
                gameObject.layer = 13;
            
            
            switch (npcType)
            {
                case NpcType.Teleport:
                {
                    if (CompareTag("Untagged"))
                        tag = "Npc_Teleport";
                    break;
                }
                case NpcType.ShopKeeper:
                    if (CompareTag("Untagged"))
                        tag = "Npc_Shop";
                    break;
            }
            
         
        }

        private void DisableDedicatedServerAnimationComponents()
        {
            var animators = GetComponentsInChildren<Animator>(true);
            foreach (var animator in animators)
            {
                if (animator != null)
                    animator.enabled = false;
            }

            var networkAnimators = GetComponentsInChildren<global::PurrNet.NetworkAnimator>(true);
            foreach (var networkAnimator in networkAnimators)
            {
                if (networkAnimator != null)
                    networkAnimator.enabled = false;
            }
        }

        

        /// <summary>
        /// Returns at once while an interaction is still running; otherwise it sets the guard and
        /// starts HandleInteraction fire-and-forget.
        /// </summary>
        public void CallDialogBox()
        {
            if (_dialogInProgress)
                return;

            _dialogInProgress = true;
            HandleInteraction().Forget();
        }
        
        private async UniTaskVoid HandleInteraction()
        {
            try
            {
                AudioGameManager.Instance.PlaySoundAction(SFXAction.NextDialog);
                TryMarkQuestContactsSeen();
                CallNextCommand();
                // The delay runs on scaled time, so with Time.timeScale at 0 it never elapses and
                // the guard stays set until the game resumes.
                await UniTask.Delay(TimeSpan.FromSeconds(0.3f), ignoreTimeScale: false);
                EnableMovePlayer();
            }
            finally
            {
                // Cleared in finally so an exception from the sound, quest or shop calls does not
                // leave the NPC permanently unclickable.
                _dialogInProgress = false;
            }
        }

        public bool ShouldShowQuestMarker()
        {
            if (QuestNpcMarkerService == null || GameManager.I?.PlayerStatus == null)
                return false;

            // Id comes from the base class; the service decides using the player's current level.
            return QuestNpcMarkerService.ShouldShowQuestMarker(Id, GameManager.I.PlayerStatus.status.lv);
        }

        public bool ShouldShowTrainerSkillMarker()
        {
            // Only trainers get this marker. It shows when a base attribute is below the cap or
            // when some learnable skill can be upgraded at the current level.
            if (npcType != NpcType.Trainer)
                return false;

            GameManager gameManager = GameManager.I;
            if (gameManager?.PlayerStatus == null || gameManager.PlayerSkill == null)
                return false;

            return HasTrainerBaseSkillAvailable(gameManager.PlayerStatus) ||
                   HasLearnablePlayerSkill(gameManager.PlayerSkill, gameManager.PlayerStatus.status.lv);
        }

        private bool HasTrainerBaseSkillAvailable(PlayerStatus playerStatus)
        {
            if (playerStatus == null)
                return false;

            // Negative caps clamp to 0, which disables the check. With the default 999, a player
            // whose attack, defence, evasion and accuracy levels are all 999 gets false; any one
            // of them at 998 gives true.
            int maxBaseSkillLevel = Mathf.Max(0, trainerBaseSkillMaxLevel);
            if (maxBaseSkillLevel <= 0)
                return false;

            return playerStatus.spAttribute.levelAtk < maxBaseSkillLevel ||
                   playerStatus.spAttribute.levelDef < maxBaseSkillLevel ||
                   playerStatus.spAttribute.levelEvasion < maxBaseSkillLevel ||
                   playerStatus.spAttribute.levelAccuracy < maxBaseSkillLevel;
        }

        private static bool HasLearnablePlayerSkill(PlayerSkill playerSkill, int playerLevel)
        {
            if (playerSkill?.allSkill == null)
                return false;

            for (int i = 0; i < playerSkill.allSkill.Count; i++)
            {
                Game.Skill.Skill skill = playerSkill.allSkill[i];
                // Skills that need no learning are skipped, as are skills already at their maximum
                // level.
                if (skill == null || !skill.isNeedLearn)
                    continue;

                int currentLevel = playerSkill.GetSkillCurrentLevel(skill.skillID);
                int maxLevel = playerSkill.GetSkillMaxLevel(skill);
                if (currentLevel >= maxLevel)
                    continue;

                // A null requirement means no next upgrade is defined, so the skill does not
                // count. Example: with a requirement of 12, player level 11 gives no match, while
                // level 12 returns true at once.
                int? requiredLevel = playerSkill.GetRequiredHeroLevelForNextUpgrade(skill);
                if (requiredLevel.HasValue && playerLevel >= requiredLevel.Value)
                    return true;
            }

            return false;
        }

        private void TryMarkQuestContactsSeen()
        {
            if (QuestNpcMarkerService == null || GameManager.I?.PlayerStatus == null)
                return;

            // The marker event is raised only when the service reports a change, so talking again
            // with no new contacts triggers no refresh.
            bool changed = QuestNpcMarkerService.MarkContactsAsSeen(Id, GameManager.I.PlayerStatus.status.lv);
            if (changed)
                E.OnChangeQuestNpcMarkers();
        }

        private void EnableMovePlayer()
        {
            _playerControl?.ResetState();
        }

        private void CallNextCommand()
        {
            if (QuestCatalog == null || QuestProgressService == null || GameManager.I?.PlayerStatus?.status == null)
                return;

            // Quests this NPC offers at the player's level take priority; if any exist, the quest
            // window opens and the type-specific screen is skipped.
            var availableQuests = QuestCatalog.GetNpcQuests(Id, QuestProgressService, GameManager.I.PlayerStatus.status.lv);
            if (availableQuests.Count > 0)
            {
                GameManager.I.CallQuest(gameObject, availableQuests);
                return;
            }

            // With no available quests, npcType picks the screen. Example: a Blacksmith whose
            // npcSubType is QuestNpc opens the potions crafter, and any other sub type opens the
            // regular crafter.
            switch (npcType)
            {
                case NpcType.ShopKeeper:
                    GameManager.I.CallShop(gameObject);
                    break;
                case NpcType.QuestNpc:
                    GameManager.I.CallQuest(gameObject);
                    break;
                case NpcType.Buyer:
                    GameManager.I.CallSellerShop(gameObject);
                    break;
                case NpcType.Teleport:
                    GameManager.I.CallTeleport(gameObject);
                    break;
                case NpcType.Trainer:
                    GameManager.I.CallTrainerShop(gameObject);
                    break;
                case NpcType.WarehouseKeeper:
                    GameManager.I.CallWarehouse(gameObject);
                    break;
                case NpcType.Blacksmith:
                    if (npcSubType == NpcType.QuestNpc)
                        GameManager.I.CallCrafterPotionsShop(gameObject);
                    else
                        GameManager.I.CallCrafterShop(gameObject);
                    break;
                // Regular and save NPCs get only the shared sound, marker update and hero reset
                // from HandleInteraction.
                case NpcType.RegularNpc:
                case NpcType.SaveNpc:
                    break;
                default:
                    // Any type not listed here, such as Guard or Skipper, has no interaction of its own.
                    break;
            }
        }
    }
}
