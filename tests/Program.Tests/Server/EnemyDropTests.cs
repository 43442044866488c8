/*
 * Tests the server roll of a slain mob's item drops, where the chance shrinks once the player is
 * far above the mob's level. The setup builds only what a drop needs: a one-sword catalog, an
 * audio manager, a loot prefab carrying ItemObj, a level-10 mob with a 50% sword drop, and a
 * player status. Each player level gets 200 rolls, and drops are counted through ItemObj's spawn
 * counter. The random seed is fixed so the counts repeat.
 */
using Assets.Script.Enemy;
using Game.Core.Classes;
using Game.Slot.Enum;
using Menu;
using Program.Tests.Game;
using Sound;
using UnityEngine;
using Xunit;

namespace Program.Tests.Server
{
    // A slain mob rolls each of its item drops on the server, its chance cut by the level penalty gold drops take.
    [Collection("Engine")]
    public class EnemyDropTests
    {
        private const int Sword = 101;

        [Fact]
        public void Each_item_drops_at_its_chance_cut_a_fifth_a_level_from_six_levels_above_the_mob()
        {
            new ServerWorld();
            GameTestItems.Catalog(new Item { item_ID = Sword, equipment_Type = EquipmentType.Right_Hand });
            new GameObject("Audio").AddComponent<AudioGameManager>();
            var loot = new GameObject("Loot");
            loot.AddComponent<ItemObj>();
            var mob = new GameObject("Mob");
            var drops = mob.AddComponent<DropItem>();
            drops.item_Obj_Pref = loot;
            drops.item_Drop_List.Add(new DropItem.Drop { item_id = Sword, percentDrop = 50f });
            var enemy = mob.AddComponent<EnemyStatus>();
            enemy.LevelEnemy = 10;
            var player = new GameObject("Hero").AddComponent<PlayerStatus>();
            player.PlayerStatusProgress = new SaveData.DataStorage.PlayerStatusProgress();
            // One frame so the new components start before rolling.
            EngineLoop.RunFrame();

            int Dropped(int playerLevel)
            {
                player.PlayerStatusProgress.playerLevel = playerLevel;
                var before = ItemObj.SpawnedInstanceCount;
                for (int i = 0; i < 200; i++)
                    drops.UseDropItem(enemy, player);
                // Counts the loot spawned since before the 200 rolls.
                return ItemObj.SpawnedInstanceCount - before;
            }

            // A dedicated server plays no sounds.
            Application.isBatchMode = true;
            try
            {
                Random.InitState(14);
                // Level 15 is 5 above the mob with no cut, so 50% of 200 is about 100. Level 19
                // loses four fifths, leaving 10% or about 20. At level 20 all five fifths are
                // gone, so nothing drops.
                Assert.InRange(Dropped(15), 80, 120);
                Assert.InRange(Dropped(19), 10, 30);
                Assert.Equal(0, Dropped(20));
            }
            finally
            {
                Application.isBatchMode = false;
            }
        }
    }
}
