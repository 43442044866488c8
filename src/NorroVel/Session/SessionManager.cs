/*
 * Counts and identifies app sessions, and keeps the session count in PlayerPrefs. The first read
 * of any checked static property creates a persistent GameObject with this component and starts a
 * session right away. A new session starts again when the app returns from the background after
 * more than 60 seconds, unless the ads system reports that an ad caused the hide. Each start
 * raises the count, makes a new ID, shifts the start dates and raises OnNewSession.
 */
using System;
using NorroVel.Ads;
using NorroVel.Tools.Extensions;
using PurrNet;
using UnityEngine;

namespace NorroVel.Session
{
    public class SessionManager : MonoBehaviour
    {
        private static SessionManager _instance;

        private const string SESSION_ID_KEY = "session_id_key";

        private static string _sessionId;

        public static PrefsDateTime ThisSessionStartTime { get; private set; } = new("start_session_date", DateTime.MinValue);
        public static PrefsDateTime PrevStartDateTime { get; private set; } = new("prev_session_date", DateTime.MinValue);
        public static bool IsThisFirstSessionToday = false;

        public static string SessionID
        {
            get
            {
                CheckInstance();
                return _sessionId;
            }
            private set
            {
                CheckInstance();
                _sessionId = value;
            }
        }

        public static bool StartSessionFromNotification;

        public static bool IsThisFirstSession => SessionNumber == 1;

        private static bool _sessionStarted;

        public static bool SessionStarted
        {
            get
            {
                CheckInstance();
                return _sessionStarted;
            }
            private set
            {
                CheckInstance();
                _sessionStarted = value;
            }
        }

        public static DateTime HideTime => _instance._hideTime;

        /// <summary>
        /// Holds MaxValue until Initialize stamps the current time; after that it holds the moment
        /// of the last pause or counted resume.
        /// </summary>
        private DateTime _hideTime = DateTime.MaxValue;

        public static event Action OnNewSession;

        private static int? _cachedSessionNumber = null;

        public static int SessionNumber
        {
            get
            {
                CheckInstance();
                if (_cachedSessionNumber != null)
                {
                    return _cachedSessionNumber.Value;
                }

                // A missing key reads as 0, so the first StartSession raises it to 1 and
                // IsThisFirstSession becomes true.
                _cachedSessionNumber = PlayerPrefs.GetInt(SESSION_ID_KEY, 0);
                return _cachedSessionNumber.Value;
            }
            private set
            {
                CheckInstance();
                _cachedSessionNumber = value;
                PlayerPrefs.SetInt(SESSION_ID_KEY, value);
            }
        }

        private static void CheckInstance()
        {
            if (_instance == null)
                Initialize();
        }

        public static void Initialize()
        {
            if (_instance != null)
            {
                return;
            }
            // _instance is assigned before StartSession runs, so the CheckInstance calls inside
            // the property setters see an instance and do not enter Initialize again.
            _instance = new GameObject("SessionManager").AddComponent<SessionManager>();
            UnityProxy.DontDestroyOnLoad(_instance.gameObject);
            _instance.StartSession();
            _instance._hideTime = DateTime.Now;
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                OnApplicationPauseSignal();
            }
            else
            {
                OnApplicationUnpause();
            }
        }

        private void OnApplicationPauseSignal()
        {
            _hideTime = DateTime.Now;
        }

        void OnApplicationUnpause()
        {
            // Returning early skips both the session check and the timestamp refresh.
            if (AdsManager.IsInited && AdsManager.IsHideApplicationByAds)
            {
                return;
            }
            // For example, a pause at 10:00:00 and a resume at 10:01:30 is 90 seconds, so a new
            // session begins; a resume after 45 seconds keeps the current session.
            if (DateTime.Now.Subtract(_hideTime).TotalSeconds > 60)
            {
                StartSession();
            }

            _hideTime = DateTime.Now;
        }

        [ContextMenu("StartNewSession")]
        private void StartSession()
        {
            SessionNumber++;
            SessionID = GenerateSessionID(SessionNumber);
            SessionStarted = true;

            // This must run before the start time is overwritten below, because both the previous
            // date and the first-today check read the old value.
            PrevStartDateTime.Set(ThisSessionStartTime.Value, false);
            // Compares calendar dates, not elapsed time. A session at 23:59 followed by one at
            // 00:01 counts as the first today, while sessions at 01:00 and 21:00 on the same date
            // do not.
            IsThisFirstSessionToday = DateTime.Now.Date - ThisSessionStartTime.Value.Date >= new TimeSpan(1, 0, 0, 0);
            
            ThisSessionStartTime.Set(DateTime.Now, false);
            
            OnNewSession?.Invoke();
        }

        /// <summary>
        /// Makes a random GUID and replaces bytes 2 and 3 with the low and high byte of the session
        /// index. ToByteArray stores the first GUID field little-endian, so these bytes become the
        /// first four hex digits of the string. For example, session 300 gives bytes 44 and 1, and
        /// the ID starts with 012c. Indexes above 65535 lose their upper bits in the byte cast.
        /// </summary>
        private string GenerateSessionID(int sessionIndex){
            Guid sessionGuid = System.Guid.NewGuid();
            Byte[] sessionGuidByteArray = sessionGuid.ToByteArray();
            
            sessionGuidByteArray[3] = (byte)(sessionIndex / 256);
            sessionGuidByteArray[2] = (byte)(sessionIndex % 256);
            
            Guid modifiedSessionGuid = new(sessionGuidByteArray);
            
            return modifiedSessionGuid.ToString();
        }
    }
}
