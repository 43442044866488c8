/*
 * Lazily created singleton for local notifications. Initialize sets the shared URI scheme that
 * Notification.Uri uses and enables sending and cancelling, which return early until then.
 */
using System;

namespace NorroVel.Notifications
{
    public class NotificationsManager
    {
        /// <summary>
        /// Static and shared by all Notification URIs; the initial value stays in use until
        /// Initialize replaces it.
        /// </summary>
        public static string Scheme { get; private set; } = "placeplease";

        public static NotificationsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotificationsManager();
                }

                return _instance;
            }
        }

        public event Action<bool> OnPermission;

        private static NotificationsManager _instance;
        private bool _isInited;

        public void Initialize(string scheme)
        {
            Scheme = scheme;
            _isInited = true;
        }

        public void SendNotification(Notification notification)
        {
            if (!_isInited)
            {
                return;
            }
        }

        public void ClearAll()
        {
        }

        public void CancelID(int id, bool repeat)
        {
            if (!_isInited)
            {
                return;
            }
        }

        public bool IsNotificationsAllowed()
        {
            // Always reports that notifications are not allowed.
            return false;
        }
    }
}
