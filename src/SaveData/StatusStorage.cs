/*
 * Restores the player's status from saved JSON into the injected progress object. With no data it
 * resets to defaults. Otherwise it copies level, resources, combat counters, position, stat
 * levels, location, skill data and regeneration timestamps from the parsed object. A single yield
 * at the end makes the restore finish asynchronously.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PurrNet.Packing;
using VContainer;

namespace SaveData
{
    using DataStorage;

    public class StatusStorage : DataStorageProvider, IPurrEquatable<StatusStorage>
    {    
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// This is the restore target, and it must be injected before RestoreState runs because
        /// both branches dereference it.
        /// </summary>
        [Inject] 
        public PlayerStatusProgress PlayerStatusProgress { get; set; }

        protected override async UniTask RestoreState(object data)
        {
            if (data == null)
                PlayerStatusProgress.InitializeDefault();
            else
            {
                // Values are copied onto the injected instance rather than replacing it, so every
                // holder of that instance sees the restored state. Any field not assigned below
                // keeps its previous value.
                var loadedData = JsonConvert.DeserializeObject<PlayerStatusProgress>(data.ToString());
                
                PlayerStatusProgress.playerLevel = loadedData.playerLevel;
                PlayerStatusProgress.currentHp = loadedData.currentHp;
                PlayerStatusProgress.currentHpMax = loadedData.currentHpMax;
                PlayerStatusProgress.currentMp = loadedData.currentMp;
                PlayerStatusProgress.currentMpMax = loadedData.currentMpMax;
                PlayerStatusProgress.isDead = loadedData.isDead;
                PlayerStatusProgress.currentExp = loadedData.currentExp;
                PlayerStatusProgress.currentExpMax = loadedData.currentExpMax;
                PlayerStatusProgress.currentSp = loadedData.currentSp;
                PlayerStatusProgress.karma = loadedData.karma;
                PlayerStatusProgress.pvpKills = loadedData.pvpKills;
                PlayerStatusProgress.pkKills = loadedData.pkKills;
                PlayerStatusProgress.pvpFlagUntilUnixSeconds = loadedData.pvpFlagUntilUnixSeconds;
                PlayerStatusProgress.positionX = loadedData.positionX;
                PlayerStatusProgress.positionY = loadedData.positionY;
                PlayerStatusProgress.positionZ = loadedData.positionZ;
                PlayerStatusProgress.levelAtk = loadedData.levelAtk;
                PlayerStatusProgress.levelDef = loadedData.levelDef;
                PlayerStatusProgress.levelAccuracy = loadedData.levelAccuracy;
                PlayerStatusProgress.levelEvasion = loadedData.levelEvasion;
                PlayerStatusProgress.levelCriticalRate = loadedData.levelCriticalRate;
                PlayerStatusProgress.levelAttackSpeed = loadedData.levelAttackSpeed;
                PlayerStatusProgress.levelAttackRange = loadedData.levelAttackRange;
                PlayerStatusProgress.levelMoveSpeed = loadedData.levelMoveSpeed;
                PlayerStatusProgress.currentLocation = loadedData.currentLocation;
                // A missing skill level list becomes an empty one, while learnedSkillIds is copied
                // as is, null included.
                PlayerStatusProgress.skillLevels = loadedData.skillLevels ?? new System.Collections.Generic.List<SkillLevelProgress>();
                PlayerStatusProgress.learnedSkillIds = loadedData.learnedSkillIds;
                PlayerStatusProgress.lastHpRegenTime = loadedData.lastHpRegenTime;
                PlayerStatusProgress.lastMpRegenTime = loadedData.lastMpRegenTime;
                PlayerStatusProgress.lastCombatResourceUseTime = loadedData.lastCombatResourceUseTime;
            }

            await UniTask.Yield();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
