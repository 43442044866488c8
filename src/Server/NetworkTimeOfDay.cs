/*
 * Keeps clients' in-game clock in line with the server's sky and shows it as text and a day/night
 * icon. The server sends the date and fractional hour to observers over a reliable ordered RPC. It
 * does so at spawn, on sunrise, sunset and day events, and whenever the OnTick countdown runs out.
 * Clients validate the values, overwrite their sky date and set _isSyncingTime, which lets Update
 * refresh the clock text.
 */
using PurrNet;
using PurrNet.Transports;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Server
{
    [UnityEngine.Scripting.Preserve]
    public sealed class NetworkTimeOfDay : NetworkBehaviour, ITick
    {
        [Min(MIN_SYNC_INTERVAL_SECONDS)]
        [SerializeField] private float _syncIntervalSeconds = 10f;
        [SerializeField] private TOD_Sky _sky;
        [SerializeField] private TMP_Text _timeText;
        [SerializeField] private Image _iconTimeOfDay;
        [SerializeField] private Sprite _iconDay;
        [SerializeField] private Sprite _iconNight;

        private const float MIN_SYNC_INTERVAL_SECONDS = 5f;
        private const float MAX_SYNC_INTERVAL_SECONDS = 60f;

        void Start()
        {
            if (_sky != null)
                _sky.ChangeDay += UpdateDayNightIcon;
        }

        bool _isSyncingTime;
        float _timeUntilSync;
        /// <summary>
        /// Both start at -1 so that the first checked frame always writes the clock text.
        /// </summary>
        int _lastHour = -1;
        int _lastMinute = -1;
        TOD_Time _time;

        protected override void OnSpawned()
        {
            base.OnSpawned();

            if (!isServer)
                return;

            if (_sky == null)
                return;

            _time = _sky.GetComponent<TOD_Time>();
            if (_time != null)
            {
                _time.OnSunrise += SyncAuthoritativeTime;
                _time.OnSunset += SyncAuthoritativeTime;
                _time.OnDay += SyncAuthoritativeTime;
            }

            SyncAuthoritativeTime();
            ResetSyncTimer();
        }

        protected override void OnDespawned()
        {
            UnsubscribeServerTimeEvents();
            base.OnDespawned();
        }

        protected override void OnDestroy()
        {
            if (_sky != null)
            {
                _sky.ChangeDay -= UpdateDayNightIcon;
            }

            // UnsubscribeServerTimeEvents clears _time after its first run, so calling it from
            // both OnDespawned and here does nothing the second time.
            UnsubscribeServerTimeEvents();
            base.OnDestroy();
        }

        public void OnTick(float delta)
        {
            if (!isServer || _sky == null)
                return;

            // The timer counts down by the tick delta; for example, with the default 10 s interval
            // and 0.05 s ticks, the time is resent every 200 ticks.
            _timeUntilSync -= delta;
            if (_timeUntilSync > 0f)
                return;

            SyncAuthoritativeTime();
            ResetSyncTimer();
        }

        void Update()
        {
            if (_isSyncingTime || isServer)
            {
                var hour = Mathf.FloorToInt(_sky.Cycle.DateTime.Hour);
                var minute = Mathf.FloorToInt(_sky.Cycle.DateTime.Minute);
                // The text is rewritten only when the displayed hour or minute changes, not every
                // frame.
                if (hour == _lastHour && minute == _lastMinute)
                    return;

                _lastHour = hour;
                _lastMinute = minute;
                if (_timeText != null)
                    _timeText.SetText("{0:00}:{1:00}", hour, minute);
            }
        }

        private void SyncAuthoritativeTime()
        {
            if (!isServer || _sky == null)
                return;

            var dateTime = _sky.Cycle.DateTime;
            // TimeOfDay.TotalHours packs the clock into one float (13:30 becomes 13.5), and month
            // and day each fit in a byte.
            SyncTimeObserversRpc(
                dateTime.Year,
                (byte)dateTime.Month,
                (byte)dateTime.Day,
                (float)dateTime.TimeOfDay.TotalHours);
        }

        [ObserversRpc(channel: Channel.ReliableOrdered, runLocally: false)]
        private void SyncTimeObserversRpc(int year, byte month, byte day, float hour)
        {
            // The server skips its own broadcast because it is the source of the time, and
            // malformed values are dropped before they reach the DateTime constructor.
            if (isServer || _sky == null || !IsValidDateTime(year, month, day, hour))
                return;

            // Rebuilds midnight of the sent date and adds the fractional hour, so an hour of 13.5
            // gives 13:30.
            _sky.Cycle.DateTime = new System.DateTime(year, month, day).AddHours(hour);
            _isSyncingTime = true;
        }

        void UpdateDayNightIcon()
        {
            if (_sky != null && _iconTimeOfDay != null)
            {
                _iconTimeOfDay.sprite = _sky.IsDay ? _iconDay : _iconNight;
            }
        }


        private void ResetSyncTimer()
        {
            // For example, an interval of 2 becomes 5 and an interval of 100 becomes 60.
            _timeUntilSync = Mathf.Clamp(_syncIntervalSeconds, MIN_SYNC_INTERVAL_SECONDS, MAX_SYNC_INTERVAL_SECONDS);
        }

        private void UnsubscribeServerTimeEvents()
        {
            if (_time == null)
                return;

            _time.OnSunrise -= SyncAuthoritativeTime;
            _time.OnSunset -= SyncAuthoritativeTime;
            _time.OnDay -= SyncAuthoritativeTime;
            _time = null;
        }

        private static bool IsValidDateTime(int year, byte month, byte day, float hour)
        {
            // The order of checks matters: year and month are tested before DaysInMonth, which
            // throws for out-of-range values, and an hour below 24 keeps the result on the sent
            // day.
            return year >= System.DateTime.MinValue.Year &&
                year <= System.DateTime.MaxValue.Year &&
                month >= 1 &&
                month <= 12 &&
                !float.IsNaN(hour) &&
                !float.IsInfinity(hour) &&
                hour >= 0f &&
                hour < 24f &&
                day >= 1 &&
                day <= System.DateTime.DaysInMonth(year, month);
        }
    }
}
