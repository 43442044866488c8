/*
 * Relays an EnemyController death found in this object's parents as a parameterless OnDeath event
 * for name views.
 */
using System;
using UnityEngine;

namespace Game.Misc.NameView
{
    /// <summary>
    /// Converts an enemy controller death event into the framework-free
    /// <see cref="IDeathNotifiable"/> contract consumed by name views.
    /// </summary>
    public sealed class EnemyDeathNotifier : MonoBehaviour, IDeathNotifiable
    {
        private EnemyController _enemyController;

        /// <summary>
        /// Looked up lazily in the parents and cached; it is searched again while still null.
        /// </summary>
        private EnemyController Controller
        {
            get
            {
                if (_enemyController == null)
                    _enemyController = GetComponentInParent<EnemyController>();
                return _enemyController;
            }
        }

        public event Action OnDeath;

        private void OnEnable()
        {
            if (Controller != null)
                Controller.OnDeath += HandleDeath;
        }

        private void OnDisable()
        {
            if (Controller != null)
                Controller.OnDeath -= HandleDeath;
        }

        private void HandleDeath(EnemyController enemy)
        {
            OnDeath?.Invoke();
        }
    }
}
