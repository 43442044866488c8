using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.Start
{
    // The client played with the mouse as a person plays it, with the sign-in service, world
    // content and a dedicated server running: a new hero enters the game, a click on a wolf (through
    // the main camera's projection) makes it the target, a second click attacks it, the wolf bites
    // back (the server's attack trigger reaches the client's animator, whose impact shows the hit),
    // and the kill's reward shows in the HUD.
    public class PlayerMouseTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "woh-mouse-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        // The hero buys a breastplate and a potion from the shopkeeper, drags the breastplate from the
        // bag onto its equipment slot (worn: the equip window's defence shows it) and the potion onto
        // the action bar's first slot, and the digit 1 uses it; then drags the worn breastplate back
        // onto the bag, which takes it off.
        [Fact]
        public void A_bought_item_dragged_onto_its_slot_is_worn_a_dragged_potion_fires_on_its_digit_and_the_worn_item_dragged_onto_the_bag_is_taken_off()
        {
            var (exitCode, output) = Play(
                "mouse 900 30", "press", "frames 200", "mouse 900 30", "press", "frames 200",
                "pick NpcShopKeeper", "frames 300",
                "click Iron Breastplate/hintButton", "frames 30", "click buttonOk", "frames 60",
                "click Small HP Potion/hintButton", "frames 30", "click buttonOk", "frames 60",
                "click PopupShop(Clone)/_closeButton", "frames 30", "click ButtonBag", "frames 30", "click ButtonEquip", "frames 30",
                "drag 101 ArmorContainer", "until EquipmentSnapshotValidationResultTargetRpc 300",
                "drag 3001 Slot0", "frames 30", "chars 1", "until RequestSupportInstantEffectServerRpc 300", "frames 30", "screen",
                "drag ArmorContainer/itemPrefab(Clone) gridLayoutGroup", "until EquipmentSnapshotValidationResultTargetRpc 300", "frames 30", "screen");

            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("until: gave up", output);
            Assert.Contains("ItemEquipService.RequestEquipmentCommandServerRpc to the server", output);
            var screens = output.Split("> screen");
            Assert.Matches(@"DefTitle ""[1-9]\d*""", screens[1]);
            Assert.Contains("itemId=3001 skillId=3001 executed=True", output);
            // Dragged from its slot onto the bag, the breastplate is taken off: back in the bag, defence back to 0.
            Assert.Contains("DefTitle \"0\"", screens[2]);
            Assert.Matches(@"101 \[interactable\]", screens[2]);
        }

        // The hunt is first accepted at the quest NPC; the kill then counts on the quest bar (the server
        // hands its quest result to the killer's client).
        [Fact]
        public void The_hero_picks_a_wolf_kills_it_and_the_HUD_and_quest_bar_show_it()
        {
            var (exitCode, output) = Play(
                "mouse 900 30", "press", "frames 200", "mouse 900 30", "press", "frames 200",
                "pick NpcQuestNpc", "frames 600", "click Quest_1", "frames 30", "click QuestInfo/btnAccept", "frames 180", "screen",
                "mouse 905 505", "frames 2", "press", "frames 400",
                "pick Wolf(Clone)", "frames 5", "screen",
                "pick Wolf(Clone)", "until ApplyProgressRewardTargetRpc", "frames 60", "screen");

            Assert.Equal(0, exitCode);
            var screens = output.Split("> screen");
            Assert.Equal(4, screens.Length);
            Assert.Contains("expLabel \"0.00%\"", screens[1]);
            Assert.Contains("questItemSliderText \"0/3\"", screens[1]);
            // Each segment holds a screen and what followed it: the first click, then the second.
            Assert.Contains("[PLAYER CLICK] object=Wolf(Clone)", screens[1]);
            Assert.Matches(@"enemyName ""Wolf \d+LV""", screens[2]);
            Assert.Matches(@"enemyHP ""\d+ / \d+""", screens[2]);
            Assert.Contains("RequestEnemyAutoAttackStartServerRpc to the server", screens[2]);
            Assert.DoesNotContain("until: gave up", output);
            var attackHashes = new[] { "Attack1", "Attack2", "AttackCritical" }.Select(UnityEngine.Animator.StringToHash);
            Assert.Matches(@"Wolf\(Clone\) animator takes trigger (" + string.Join("|", attackHashes) + @")\r?\n", screens[2]);
            Assert.Contains("TextDamageSpawner.SpawnDamageServerRpc to the server", screens[2]);
            Assert.Contains("EnemyIdentity.RpcSyncAggroTarget from Server", output);
            Assert.Matches(@"You took <color=#FF0000>\d+</color> damage from <color=#FF0000>Wolf</color>", screens[3]);
            Assert.Matches(@"expLabel ""(?!0\.00%)[0-9.]+%""", screens[3]);
            Assert.Contains("questItemSliderText \"1/3\"", screens[3]);
        }

        // A new hero from the start into the game, then the commands, with the whole stack running.
        private (int exitCode, string output) Play(params string[] commands)
        {
            var enter = new[]
            {
                "frames 600", "click _signInButton", "frames 5", "click _registerButton", "frames 120",
                "type _createEmailInput mouse-" + Guid.NewGuid().ToString("N") + "@player.example",
                "type _createPasswordInput start-password-1",
                "type _createPasswordConfirmationInput start-password-1",
                "click _createSignInButton", "frames 300", "click _newGameButton", "frames 300",
                "type _playerField Mo" + Guid.NewGuid().ToString("N").Substring(0, 6),
                "frames 5", "click buttonStart", "until selected for this session 900", "frames 300",
                "click _loadGameButton", "until owner Player 1800", "frames 300",
            };
            return ClientStartTests.RunWithStack(_folder, string.Join("\n", enter) + "\n" + string.Join("\n", commands) + "\nquit\n");
        }
    }
}
