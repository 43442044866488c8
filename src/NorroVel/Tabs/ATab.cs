using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Tabs
{
    /// <summary>
    /// One tab of a TabSystem: its key, its page and its button. The concrete tab draws the active
    /// and locked looks.
    /// </summary>
    public abstract class ATab<T> : MonoBehaviour where T : Enum
    {
        [SerializeField]
        private T _tab;
        [SerializeField]
        private Button _button;
        /// <summary>
        /// A component implementing IPageAnimator, since Unity does not serialize interface fields.
        /// A tab without a page leaves it empty.
        /// </summary>
        [SerializeField]
        private MonoBehaviour _pageAnimator;

        protected TabSystem<T> _tabSystem;
        protected bool _isLocked;

        public T Tab => _tab;

        public IPageAnimator PageAnimator => _pageAnimator as IPageAnimator;

        /// <summary>
        /// Called once by the system from its Start; clicks reach the system from then on.
        /// </summary>
        public void Initialize(TabSystem<T> tabSystem)
        {
            _tabSystem = tabSystem;
            _button.onClick.AddListener(OnClick);
        }

        public void Activate()
        {
            Active(true);
        }

        public void Deactivate()
        {
            Active(false);
        }

        /// <summary>
        /// Shows the tab as the current one or not, without animation.
        /// </summary>
        public abstract void Active(bool active);

        public virtual void SetLocked(bool locked)
        {
            _isLocked = locked;
        }

        /// <summary>
        /// A locked tab reports the click as disabled, so the system does not switch to it.
        /// </summary>
        private void OnClick()
        {
            if (_isLocked)
                _tabSystem.OnClickTabDisabled(this);
            else
                _tabSystem.OnClickTab(this);
        }
    }
}
