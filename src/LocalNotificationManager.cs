/*
 * Schedules the local daily notifications. On initialize and on every resume, it clears displayed
 * notifications and then, after a five-second DOTween delay, plans 21 weekly-repeating
 * notifications: three times a day for each of the seven days of the current week. The plan is
 * sent one notification per frame through a coroutine. Pausing kills the pending delay. The static
 * flags and the plan list are shared across instances, so overlapping planning requests are
 * ignored.
 */
using DG.Tweening;
using NorroVel.Analytics;
using NorroVel.Localizations;
using NorroVel.Notifications;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocalNotificationManager : VContainer.Unity.IInitializable, IDisposable
{
    /// <summary>
    /// True from the moment a plan is scheduled until it runs or the app pauses; OnNewSession
    /// ignores requests while it is set.
    /// </summary>
    private static bool _isPlaningNotificationInProgress;
    private static bool _isPlaningNotificationCompleted;
    private static Tween _planingNotifications;
    private static readonly List<NotificationInfo> _notifiactionsPlan = new List<NotificationInfo>();
    /// <summary>
    /// These are the ids 400 + day*3 + slot for days 0..6 and slots 1..3. They are passed when
    /// cancelling, to say whether the id repeats.
    /// </summary>
    private static readonly HashSet<int> REPEAT_IDS = new HashSet<int>()
    {
        401,402,403,
        404,405,406,
        407,408,409,
        410,411,412,
        413,414,415,
        416,417,418,
        419,420,421
    };
    /// <summary>
    /// Delay in seconds before planning, as used by AppendInterval.
    /// </summary>
    private const int PLANING_TIMEOUT_NEW_SESSION = 5;
    private Coroutine _planingCoroutine;

    public void Dispose()
    {
        ApplicationPauseExecute.OnApplicationPauseEvent -= OnAppPause;
        ApplicationPauseExecute.OnApplicationUnpauseEvent -= OnAppUnpause;
    }

    public void Initialize()
    {
        ApplicationPauseExecute.OnApplicationPauseEvent += OnAppPause;
        ApplicationPauseExecute.OnApplicationUnpauseEvent += OnAppUnpause;
        // The handler is attached before Initialize so it can see the permission result. The
        // PlayerPrefs key makes the analytics event go out at most once per install.
        NotificationsManager.Instance.OnPermission += b =>
        {
            if (!PlayerPrefs.HasKey("local_notification_permission_sent"))
            {
                PlayerPrefs.SetInt("local_notification_permission_sent", 1);
                AnalyticsManager.SendNotificationPermissionAction(NotificationsManager.Instance.IsNotificationsAllowed() ? "ok" : "cancel");
            }
        };
        NotificationsManager.Instance.Initialize("swap-pixel");
        ClearDisplayedNotifications();
        CancelAll();
        OnNewSession();
    }

    private void OnAppPause()
    {
        _planingNotifications?.Kill();
        // Without this reset, the interrupted plan would leave the flag set, and every later
        // OnNewSession would return early.
        _isPlaningNotificationInProgress = false;
    }

    private void OnAppUnpause()
    {
        ClearDisplayedNotifications();
        OnNewSession();
    }

    public enum NotificationId
    {
        Daily = 400
    }

    private void OnNewSession()
    {
        if (_isPlaningNotificationInProgress) return;
        _isPlaningNotificationInProgress = true;
        _isPlaningNotificationCompleted = false;
        _planingNotifications?.Kill();
        _planingNotifications = DOTween.Sequence().AppendInterval(PLANING_TIMEOUT_NEW_SESSION)
            .AppendCallback(() =>
            {
                CreateNotificationsOnNewSession();
                _isPlaningNotificationCompleted = true;
                _isPlaningNotificationInProgress = false;
            });
    }

    private void ClearDisplayedNotifications()
    {
        // Stops any sending coroutine still in progress, so a resume does not keep sending the old
        // plan while a new one is prepared.
        if (_planingCoroutine != null) CoroutineManager.StopCoroutineStatic(_planingCoroutine);
        NotificationsManager.Instance.ClearAll();
    }

    private void CreateNotificationsOnNewSession()
    {
        void PlanDaily(DateTime dateTime, NotificationId notificationId, int i)
        {
            // The localization key and the id share the same index i. For example, i = 4 reads
            // notify_daily_4 and uses id 404.
            var data = LocalizationManager.GetNotification($"notify_daily_{i}");
            var notificationInfo = new NotificationInfo
            {
                Date = dateTime.Date,
                Time = dateTime,
                NotificationId = notificationId,
                Id = (int)notificationId + i,
                Notification = new Notification
                {
                    Id = (int)notificationId + i,
                    Title = data.Title,
                    Message = data.Body,
                    TargetTime = dateTime,
                    Data = new Dictionary<string, string>
                    {
                        { "key", data.Key },
                        { "notification_time", dateTime.ToString("u") }
                    },
                    RepeatIntervalType = Notification.EnumTimeType.Weeks,
                    RepeatInterval = 1,
                    EndRepeatTime = dateTime.Date.AddDays(7)
                }
            };
            _notifiactionsPlan.Add(notificationInfo);
        }
        // The shared plan list is rebuilt from scratch each time, so earlier entries never carry
        // over.
        _notifiactionsPlan.Clear();
        var firstDay = DateTime.Now.FirstDayOfWeek();
        var nowTime = DateTime.Now;
        for (int i = 0; i < 7; i++)
        {
            var day = firstDay.AddDays(i);
            // Slot indices run day*3 + 1..3. Day 0 gives 401, 402 and 403 at 10:30, 14:30 and
            // 19:30, and day 6 gives 419 to 421. A slot that has already passed moves to the same
            // time next week.
            var dateTime = new DateTime(day.Year, day.Month, day.Day, 10, 30, 0, DateTimeKind.Local);
            if (nowTime < dateTime)
            {
                PlanDaily(dateTime, NotificationId.Daily, i * 3 + 1);
            }
            else
            {
                PlanDaily(dateTime.AddDays(7), NotificationId.Daily, i * 3 + 1);
            }

            dateTime = new DateTime(day.Year, day.Month, day.Day, 14, 30, 0, DateTimeKind.Local);
            if (nowTime < dateTime)
            {
                PlanDaily(dateTime, NotificationId.Daily, i * 3 + 2);
            }
            else
            {
                PlanDaily(dateTime.AddDays(7), NotificationId.Daily, i * 3 + 2);
            }
            dateTime = new DateTime(day.Year, day.Month, day.Day, 19, 30, 0, DateTimeKind.Local);
            if (nowTime < dateTime)
            {
                PlanDaily(dateTime, NotificationId.Daily, i * 3 + 3);
            }
            else
            {
                PlanDaily(dateTime.AddDays(7), NotificationId.Daily, i * 3 + 3);
            }
        }

        _planingCoroutine = CoroutineManager.StartCoroutineStatic(InternalCreateNotificationsCoroutine(_notifiactionsPlan));
    }

    private void CancelNotifications(params int[] ids)
    {
        for (int i = 0; i < ids.Length; i++)
        {
            NotificationsManager.Instance.CancelID(ids[i], IsRepeatById(ids[i]));
        }
    }

    private void CancelAll()
    {
        // maxId is 400 + 21 = 421 and is exclusive, so this loop cancels ids 400 through 420.
        const int maxId = (int) NotificationId.Daily + 3 * 7;
        const int minId = (int) NotificationId.Daily;
        
        for (int i = minId; i < maxId; i++)
        {
            CancelNotifications(i);
        }
    }

    private IEnumerator InternalCreateNotificationsCoroutine(List<NotificationInfo> notifications)
    {
        var nowTime = DateTime.Now;
        // Drops entries that are already past at the moment the coroutine starts. Sending one
        // entry per frame spreads the platform calls over 21 frames.
        var innerNotifications = notifications.Where(notificationData => notificationData.Time >= nowTime)
            .ToList();
        for (int i = 0; i < innerNotifications.Count; i++)
        {
            InternalCreateNotification(innerNotifications[i]);
            yield return null;
        }
    }

    private void InternalCreateNotification(NotificationInfo notification)
    {
        // Cancelling the same id first means a new plan replaces a scheduled notification instead
        // of adding a duplicate.
        CancelNotifications(notification.Id);
        NotificationsManager.Instance.SendNotification(notification.Notification);
    }

    private bool IsRepeatById(int id)
        => REPEAT_IDS.Contains(id);

    private class NotificationInfo
    {
        public int Id;
        public NotificationId NotificationId;
        public DateTime Time;
        public DateTime Date;
        public Notification Notification;

        public override string ToString()
        {
            return Notification.ToString();
        }
    }
}
