/*
 * Data model for a scheduled local notification. It holds the title, message, fire time, an
 * optional repeat interval and end time, the interruption level, and a deep-link URI built from
 * NotificationsManager.Scheme, Host and Data. Helper methods turn the times into seconds relative
 * to now. Clone copies every stored field and gives the copy its own Data dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorroVel.Notifications
{
    public class Notification
    {
        /// <summary>
        /// Values are pinned to 0 through 3, so each level's number stays the same if members are
        /// reordered.
        /// </summary>
        public enum EnumInterruptionLevel
        {
            Passive = 0,
            Active = 1,
            TimeSensitive = 2,
            Critical = 3
        }

        public enum EnumTimeType
        {
            Seconds,
            Minutes,
            Hours,
            Days,
            Weeks,
            Months
        }

        public int Id { get; set; }
        public Dictionary<string, string> Data;
        public string Host = "notification";
        public string Title = "Insert title";
        public string Message = "Insert message";

        public override string ToString()
        {
            // The fire time is written as yyyy:MM:dd HH:mm, with colons between year, month and
            // day.
            var str = string.Format("[Notification] Fire time : {0:yyyy:MM:dd HH:mm}; Title : {1}; Message : {2}\n",
                                    TargetTime,
                                    Title,
                                    Message);

            // Without a repeat type, only the URI follows the title line. Otherwise a repetition
            // line comes first, giving the interval, the type and the end time, or none.
            if (RepeatIntervalType == null)
            {
                var postfixStr = "Uri : " + Uri;

                return str + postfixStr;
            }

            {
                var postfixStr = (RepeatIntervalType != null
                                     ? string.Format("Repetition : {0} {1}; End repeat: {2}\n",
                                                     RepeatInterval,
                                                     RepeatIntervalType,
                                                     EndRepeatTime?.ToString("yyyy:MM:dd HH:mm") ?? "none")
                                     : "") +
                                 "Uri : " + Uri;

                return str + postfixStr;
            }
        }

        public System.Nullable<EnumTimeType> RepeatIntervalType;

        public string Uri => NotificationsManager.Scheme +
                             "://" +
                             Host +
                             (Data != null
                                  ? "?" + string.Join("&", Data.Select(pair => pair.Key + "=" + pair.Value))
                                  : string.Empty);

        public int RepeatInterval;
        public System.Nullable<DateTime> EndRepeatTime;
        public EnumInterruptionLevel InterruptionLevel;
        public DateTime TargetTime;

        /// <summary>
        /// Returns the repeat period in seconds. Days with RepeatInterval 2 gives 2 × 86400 =
        /// 172800, and Weeks with 1 gives 604800. Months has no case and falls through to 0, as
        /// does a missing repeat type.
        /// </summary>
        public long GetRepeatTimeSpan()
        {
            if (RepeatIntervalType != null)
            {
                switch (RepeatIntervalType)
                {
                    case EnumTimeType.Seconds:

                        return (long)new TimeSpan(0, 0, RepeatInterval).TotalSeconds;
                    case EnumTimeType.Minutes:
                        return (long)new TimeSpan(0, RepeatInterval, 0).TotalSeconds;
                    case EnumTimeType.Hours:
                        return (long)new TimeSpan(RepeatInterval, 0, 0).TotalSeconds;
                    case EnumTimeType.Days:
                        return (long)new TimeSpan(RepeatInterval, 0, 0, 0).TotalSeconds;
                    case EnumTimeType.Weeks:
                        return (long)new TimeSpan(RepeatInterval * 7, 0, 0, 0).TotalSeconds;
                }
            }

            return 0;
        }

        public long GetDelay()
        {
            // Whole seconds from now until TargetTime, truncated toward zero and negative once
            // that time has passed. The subtraction ignores DateTimeKind, so TargetTime is treated
            // as local time.
            return (long)(TargetTime - DateTime.Now).TotalSeconds;
        }

        public long GetEndRepeat()
        {
            if (EndRepeatTime == null)
            {
                // -1 means there is no end time.
                return -1;
            }

            return (long)(EndRepeatTime.Value - DateTime.Now).TotalSeconds;
        }

        public Notification Clone()
        {
            // Data is copied into a new dictionary, so edits to the clone's data leave the
            // original untouched.
            return new Notification {
                                        Id = Id,
                                        Data = Data?.ToDictionary(pair => pair.Key, pair => pair.Value),
                                        Title = Title,
                                        Message = Message,
                                        RepeatIntervalType = RepeatIntervalType,
                                        RepeatInterval = RepeatInterval,
                                        EndRepeatTime = EndRepeatTime,
                                        InterruptionLevel = InterruptionLevel,
                                        Host = Host,
                                        TargetTime = TargetTime
                                    };
        }
    }
}
