using Assets.Script.UI.Popups;
using NorroVel.VContainer;
using NorroVel.Windows;
using PurrNet;
using Client.VContainer;
using Data;
using Game.Chat;
using Game.EventSystem;
using Player.Controller.HeroController;
using Player.Controller.PlayerAnimation;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace Program.Tests.Game
{
    // A dead hero's gameplay windows are blocked; the death screen still opens three seconds later.
    [Collection("Engine")]
    public class DeathScreenTests
    {
        [Fact]
        public void The_death_screen_opens_past_the_block_set_for_it()
        {
            EngineLoop.Reset();
            // The host controls the hero's animator.
            new GameObject("NetworkManager").AddComponent<NetworkManager>().StartServer();
            var root = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
            // What the client scope gives the hero's controller and animation.
            var scope = root.CreateChild(builder =>
            {
                builder.Register<AppData>(Lifetime.Singleton).AsSelf();
                builder.Register<GameEventSystem>(Lifetime.Singleton).AsSelf();
                builder.Register<ChatRecipientSelection>(Lifetime.Singleton).As<IChatRecipientSelection>();
            });
            typeof(MonoHelper).GetProperty(nameof(MonoHelper.Scope)).SetValue(null, scope);
            var windows = scope.Container.Resolve<WindowsManager>();
            windows.SetWindowsConfig(Resources.Load<WindowsConfig>("Configs/WindowsConfig"));
            new GameObject("ClientSettings").AddComponent<ClientSettings>();
            var go = new GameObject("Hero");
            go.AddComponent<Animator>();
            var hero = go.AddComponent<HeroController>();
            // Its own update, which walks and idles a living hero, stays out of the death.
            hero.enabled = false;
            var animation = go.AddComponent<AnimationManager>();

            // What HeroController.EnterDeathState leaves for the animation's death.
            hero.CtrlAnimState = global::ControlAnimationState.Death;
            windows.SetGameplayWindowOpeningBlocked(true);
            animation.Death();

            Assert.True(EngineLoop.RunUntil(() => windows.IsOpened<PopupDeadWindow>(), 400));

            // Reborn, then a second death in the same session: the window comes again with a live button.
            Reborn(windows).OnPointerClick(null);
            Assert.True(EngineLoop.RunUntil(() => !windows.IsOpened<PopupDeadWindow>(), 100));
            // What HeroController.ApplyServerReborn leaves for the next death.
            animation.oneCheckDeadReset = false;
            animation.Death();
            Assert.True(EngineLoop.RunUntil(() => windows.IsOpened<PopupDeadWindow>(), 400));
            Assert.True(Reborn(windows).IsInteractable());
        }

        private static Button Reborn(WindowsManager windows) =>
            windows.TopWindow(WindowLayersEnum.Popup).transform.Find("_buttonReborn").GetComponent<Button>();
    }
}
