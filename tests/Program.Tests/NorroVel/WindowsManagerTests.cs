using NorroVel.VContainer;
using NorroVel.Windows;
using UI.Popups;
using UnityEngine;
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
            _windows = scope.Container.Resolve<WindowsManager>();
            _windows.SetWindowsConfig(Resources.Load<WindowsConfig>("Configs/WindowsConfig"));
        }

        [Fact]
        public void The_loading_shadow_opens_on_the_popup_layer_and_closes_itself_after_three_seconds()
        {
            bool closedByCallback = false;
            var popup = _windows.Open<PopupShadow>();
            popup.Init(() => closedByCallback = true);
            EngineLoop.RunFrames(30);

            Assert.True(_windows.IsOpened<PopupShadow>());
            Assert.True(popup.IsShowing);
            Assert.Same(popup, _windows.TopWindow(WindowLayersEnum.Popup));

            Assert.True(EngineLoop.RunUntil(() => closedByCallback && !popup.IsShowing, 400));
            Assert.False(_windows.IsOpened<PopupShadow>());
            Assert.Same(popup, _windows.Open<PopupShadow>());
        }
    }
}
