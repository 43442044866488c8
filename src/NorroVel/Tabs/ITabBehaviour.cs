/*
 * Tab contract that toggles the active state and holds a callback for repeated clicks.
 */
using System;

namespace NorroVel.Tabs
{
    public interface ITabBehaviour
    {
        public Action OnClickRepeat { get; }
        public void InitializeOnRepeatAction(Action action);
        public void Active(bool active);
    }
}
