/*
 * Resolves WindowsManager from a new GameLifetimeScope and gives it the WindowsConfig from
 * Resources before each test. Windows are then opened by type and driven with EngineLoop frames.
 * One test checks the loading shadow on the popup layer: it shows, closes itself and calls back,
 * and the same instance comes back when reopened. The other checks that the store price popup can
 * be opened and confirmed again in one session.
 */
using System.Collections.Generic;
using NorroVel.VContainer;
using NorroVel.Windows;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Program.Tests.NorroVel
{
    // Windows come from the root scope's WindowsManager, which opens them from the windows config.
    [Collection("Engine")]
    public class WindowsManagerTests
    {
        private readonly WindowsManager _windows;

        public WindowsManagerTests()
        {
            EngineLoop.Reset();
            var scope = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
            // Each test gets its own scope, and with it its own manager.
            _windows = scope.Container.Resolve<WindowsManager>();
            _windows.SetWindowsConfig(Resources.Load<WindowsConfig>("Configs/WindowsConfig"));
        }

        [Fact]
        public void The_loading_shadow_opens_on_the_popup_layer_and_closes_itself_after_three_seconds()
        {
            bool closedByCallback = false;
            var popup = _windows.Open<PopupShadow>();
            popup.Init(() => closedByCallback = true);
            // 30 frames let the popup finish opening before its state is checked.
            EngineLoop.RunFrames(30);

            Assert.True(_windows.IsOpened<PopupShadow>());
            Assert.True(popup.IsShowing);
            Assert.Same(popup, _windows.TopWindow(WindowLayersEnum.Popup));

            // 400 frames comfortably cover the three-second self-close. Both the callback and the
            // hidden state are required.
            Assert.True(EngineLoop.RunUntil(() => closedByCallback && !popup.IsShowing, 400));
            Assert.False(_windows.IsOpened<PopupShadow>());
            // Reopening returns the same instance, so a closed window is reused rather than
            // recreated.
            Assert.Same(popup, _windows.Open<PopupShadow>());
        }

        // A store's entries are priced one by one in PopupEditShop; the second item's OK counts as the first one's did.
        [Fact]
        public void The_store_price_popup_takes_a_second_item_in_the_same_session()
        {
            var priced = new List<(int count, int price)>();
            for (int i = 1; i <= 2; i++)
            {
                var popup = _windows.Open<PopupEditShop>();
                // Price is 100 times i, so the two rounds must report 100 and then 200.
                popup.Initialize((count, price) => priced.Add((count, price)), new Menu.Item { item_ID = 3001 }, 5, 100 * i, "Ann's store");
                // Clicking with a null event stands in for tapping the OK button.
                popup.transform.Find("buttonOk").GetComponent<Button>().OnPointerClick(null);
                Assert.True(EngineLoop.RunUntil(() => priced.Count == i, 100));
            }
            Assert.Equal(new[] { (1, 100), (1, 200) }, priced);
        }
    }
}
