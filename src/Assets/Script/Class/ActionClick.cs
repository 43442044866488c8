/*
 * Wraps either a plain callback or a string callback with a stored level, so a click can be run
 * through ICommandMap without knowing which kind it holds.
 */
using System;

namespace Assets.Script.Class
{
    public class ActionClick : ICommandMap
    {
        private readonly Action _callback;
        private readonly Action<string> _callbackLevel;

        public ActionClick(Action callback)
        {
            _callback = callback;
        }

        public ActionClick(Action<string> callbackLevel, string level)
        {
            _callbackLevel = callbackLevel;
            _level = level;
        }

        private readonly string _level;

        public bool CanExecute() => _callback != null;

        public bool CanExecuteLevel() => _callbackLevel != null;

        /// <summary>
        /// Each constructor sets only one callback, so at most one branch runs, and a null callback
        /// makes Execute do nothing.
        /// </summary>
        public void Execute()
        {
            if (CanExecute()) _callback?.Invoke();

            if (CanExecuteLevel()) _callbackLevel?.Invoke(_level);
        }
    }
}
