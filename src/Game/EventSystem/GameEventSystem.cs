/*
 * A shared hub of game notifications: each notification is either a public Action field or an
 * event, paired with an On* method that invokes it when anything is subscribed. Public Action
 * fields can be reassigned or invoked by any code, whereas the events can be raised only through
 * their On* methods. Each of the six player-data "loaded" methods writes its timestamp to
 * AppData.LastDataTimeSaveData before notifying, so whichever load runs last sets that value.
 * PurrEquals always returns true, so PurrNet equality checks treat any two instances as equal.
 */
using System;
using Data;
using Game.Bag;
using Google.Protobuf;
using PurrNet.Packing;
using Server;
using UnityEngine;

namespace Game.EventSystem
{
    public class GameEventSystem : IPurrEquatable<GameEventSystem>
    {
        /// <summary>
        /// Plain delegate fields: `=` replaces every existing subscriber, while `+=` adds one.
        /// </summary>
        public Action InitComplete;
        public Action LoadDataComplete;
        public Action<EnemyStatus> KillEnemy;
        public Action<HeroIdentity, HeroIdentity> PvpPlayerKilled;

        /// <summary>
        /// Declared as an event, so outside code can only subscribe or unsubscribe, and raising it
        /// goes through OnPlayerCombatStateReset.
        /// </summary>
        public event Action PlayerCombatStateReset;

        public void OnPlayerCombatStateReset()
        {
            PlayerCombatStateReset?.Invoke();
        }

        public Action<EnemyStatus> DamageEnemy;
        public Action<EnemyStatus> ChangeEnemyStatusEffects;
        public Action<Vector3> LoadPlayerPosition;

        public Action BaffPlayerLoaded;
        public Action ChangeBuffItem;
        public Action UsedSkillItem;
        public Action SaveBuffItem;

        public Action BagPlayerLoaded;
        public Action ChangeMoney;
        public Action DropItem;
        public Action SellItem;
        public Action ChangeItemInToWarehouse;
        public Action<Game.Bag.Bag, string> ChangeSaleItem;
        public Action PickUpItem;
        public Action UsedItem;

        public Action EquipmentPlayerLoaded;
        public Action PutEquipItem;
        public Action RemoteEquipItem;

        public Action QuestPlayerLoaded;
        public Action QuestComplete;
        public Action ChangeQuestStatus;
        public Action ChangeQuestNpcMarkers;

        /// <summary>
        /// These two are events, unlike the neighbouring Action fields, so only OnSkillPlayerLoaded
        /// and OnSkillHotBarChanged can raise them.
        /// </summary>
        public event Action SkillPlayerLoaded;
        public event Action SkillHotBarChanged;

        public Action LoadPlayerStatus;
        public Action UpdateStatus;
        public Action ChangePlayerStatus;
        public Action SavePlayerStatus;

        /// <summary>
        /// Null-conditional invocation makes every On* method a no-op without subscribers; an
        /// exception in one handler stops the handlers after it.
        /// </summary>
        public void OnInitComplete()
        {
            InitComplete?.Invoke();
        }

        public void OnLoadDataComplete()
        {
            LoadDataComplete?.Invoke();
        }

        public void OnKillEnemy(EnemyStatus name)
        {
            KillEnemy?.Invoke(name);
        }

        /// <summary>
        /// Handlers receive the killer first and the victim second.
        /// </summary>
        public void OnPvpPlayerKilled(HeroIdentity killer, HeroIdentity victim)
        {
            PvpPlayerKilled?.Invoke(killer, victim);
        }

        public void OnDamageEnemy(EnemyStatus status)
        {
            DamageEnemy?.Invoke(status);
        }

        public void OnChangeEnemyStatusEffects(EnemyStatus status)
        {
            ChangeEnemyStatusEffects?.Invoke(status);
        }

        public void OnLoadPlayerPosition(Vector3 position)
        {
            LoadPlayerPosition?.Invoke(position);
        }

        public event Action DestroyPlayer;

        public void OnDestroyPlayer()
        {
            DestroyPlayer?.Invoke();
        }

        public event Action ChangeHeroes;

        public void OnChangeHeroes()
        {
            ChangeHeroes?.Invoke();
        }

        /// <summary>
        /// The timestamp is stored before subscribers run, so handlers reading AppData already see
        /// the new value.
        /// </summary>
        public void OnBaffPlayerLoaded(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            BaffPlayerLoaded?.Invoke();
        }

        public void OnChangeBuffItem()
        {
            ChangeBuffItem?.Invoke();
        }

        public void OnUsedSkillItem()
        {
            UsedSkillItem?.Invoke();
        }

        public void OnSaveBuffItem()
        {
            SaveBuffItem?.Invoke();
        }

        public void OnBagPlayerLoaded(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            BagPlayerLoaded?.Invoke();
        }

        public void OnChangeMoney()
        {
            ChangeMoney?.Invoke();
        }

        public void OnDropItem()
        {
            DropItem?.Invoke();
        }

        public void OnSellItem()
        {
            SellItem?.Invoke();
        }

        public void OnChangeItemInToWarehouse()
        {
            ChangeItemInToWarehouse?.Invoke();
        }

        /// <summary>
        /// Forwards the bag entry together with the name of the grid it belongs to.
        /// </summary>
        public void OnChangeSaleItem(Game.Bag.Bag item, string gridName)
        {
            ChangeSaleItem?.Invoke(item, gridName);
        }

        public void OnPickUpItem()
        {
            PickUpItem?.Invoke();
        }

        public void OnUsedItem()
        {
            UsedItem?.Invoke();
        }

        public void OnEquipmentPlayerLoaded(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            EquipmentPlayerLoaded?.Invoke();
        }

        public void OnPutEquipItem()
        {
            PutEquipItem?.Invoke();
        }

        public void OnRemoteEquipItem()
        {
            RemoteEquipItem?.Invoke();
        }

        public void OnQuestPlayerLoaded(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            QuestPlayerLoaded?.Invoke();
        }

        public void OnQuestComplete()
        {
            QuestComplete?.Invoke();
        }

        public void OnChangeQuestStatus()
        {
            ChangeQuestStatus?.Invoke();
        }

        public void OnChangeQuestNpcMarkers()
        {
            ChangeQuestNpcMarkers?.Invoke();
        }

        public void OnSkillPlayerLoaded(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            SkillPlayerLoaded?.Invoke();
        }

        public void OnSkillHotBarChanged()
        {
            SkillHotBarChanged?.Invoke();
        }

        public void OnLoadPlayerStatus(DateTime lastModified)
        {
            AppData.LastDataTimeSaveData = lastModified;
            LoadPlayerStatus?.Invoke();
        }

        public void OnUpdateStatus()
        {
            UpdateStatus?.Invoke();
        }

        public void OnChangePlayerStatus()
        {
            ChangePlayerStatus?.Invoke();
        }

        public void OnSavePlayerStatus()
        {
            SavePlayerStatus?.Invoke();
        }

        /// <summary>
        /// No field is compared, so every pair of instances counts as equal.
        /// </summary>
        public bool PurrEquals(GameEventSystem other)
        {
            return true;
        }
    }
}
