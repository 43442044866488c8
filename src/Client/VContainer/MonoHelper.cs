/*
 * Base MonoBehaviour that fills its [Inject] members from a static VContainer scope. Init must
 * store a scope before any subclass Awake runs, or Awake throws. After that, AddToScope injects
 * other objects and Resolve fetches registrations from the same container.
 */
using Cysharp.Threading.Tasks;
using Game.Core;
using Game.Core.Classes;
using Game.EventSystem;
using Game.Slot;
using Game.Slot.Enum;
using NorroVel.Windows;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using VContainer;
using VContainer.Unity;

namespace Client.VContainer
{
    public class MonoHelper : MonoBehaviour
    {
        [Inject] public Data.AppData AppData;
        [HideInInspector] [Inject] public WindowsManager WindowsManager;

        #region Properties

        [Inject]
        public GameEventSystem E { get; set; }

        /// <summary>
        /// Static, so the last scope passed to Init is shared by every MonoHelper.
        /// </summary>
        public static LifetimeScope Scope { get; private set; }

        #endregion

        protected void Init(LifetimeScope scope)
        {
            Scope = scope;
        }

        protected virtual void Awake()
        {
            if (Scope == null) throw new Exception("Scope is null. Please check the VContainer settings");
            Scope.Container.Inject(this);
        }

        protected void AddToScope<T>(T obj)
        {
            Scope.Container.Inject(obj);
        }

        protected T Resolve<T>()
        {
            return Scope.Container.Resolve<T>();
        }
    }
}
