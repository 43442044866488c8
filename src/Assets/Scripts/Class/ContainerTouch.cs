/*
 * Base for UI components that route button clicks to named commands. Awake runs PreInit and then
 * the abstract InitUIHandlers. Start then adds a PointerClick entry to every child Button, and a
 * click looks up that button's GameObject name in Commands and runs the matching command.
 * OnDestroy drops the table and empties the child triggers, and EnableInput and DisableInput set
 * every child Button's interactable flag.
 */
using Client.VContainer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Class
{
    public abstract class ContainerTouch : MonoHelper
    {
        public int LastDepthValue { get; protected set; }

        /// <summary>
        /// Keys are button GameObject names; a click on a button whose name has no key does
        /// nothing.
        /// </summary>
        protected Dictionary<string, ICommandMap> Commands;

        protected ContainerTouch()
        {
            Commands = new Dictionary<string, ICommandMap>();
        }

        private void Subscribe()
        {
            // Passing true includes inactive children, so buttons hidden at Start are wired too,
            // while buttons added after Start get no entry.
            var allButtons = gameObject.GetComponentsInChildren<Button>(true);
            foreach (var item in allButtons)
            {
                var eventTrigger = item.gameObject.GetComponent<EventTrigger>();
                // An existing EventTrigger is reused, so the click entry is appended to its other
                // entries rather than replacing them.
                if (eventTrigger == null) eventTrigger = item.gameObject.AddComponent<EventTrigger>();

                AddClickEvent(eventTrigger, item);
            }
        }

        private void AddClickEvent(EventTrigger eventTrigger, Button button)
        {
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            // The name is read inside the callback, at click time, so renaming a button at runtime
            // changes which command key it triggers.
            entry.callback.AddListener((data) =>
            {
                EventWorker(
                    button.gameObject,
                    new UIEventArgs(button.gameObject.name)
                );
            });

            eventTrigger.triggers.Add(entry);
        }

        protected void EventWorker(object sender, UIEventArgs e)
        {
            try
            {
                if (Commands.ContainsKey(e.Info))
                {
                    Commands[e.Info].Execute();
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }

        protected virtual void PreInit()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            PreInit();

            InitUIHandlers();
        }

        protected virtual void Start()
        {
            Subscribe();
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnDestroy()
        {
            // The triggers are emptied right after, so no click callback is left holding a
            // reference to the null table.
            Commands = null;

            var eventTriggers = gameObject.GetComponentsInChildren<EventTrigger>(true);
            foreach (var trigger in eventTriggers)
            {
                // Clear removes every entry on each child EventTrigger, including entries this
                // class did not add.
                trigger.triggers.Clear();
            }
        }

        public virtual void EnableInput()
        {
            SetButtonInteractableState(true);
        }

        public virtual void DisableInput()
        {
            SetButtonInteractableState(false);
        }

        private void SetButtonInteractableState(bool state)
        {
            var buttons = gameObject.GetComponentsInChildren<Button>(true);
            
            foreach (var button in buttons)
            {
                button.interactable = state;
            }
        }

        protected abstract void InitUIHandlers();
    }
}
