/*
 * Static logging helpers that send messages, warnings, errors and exceptions to Debug.unityLogger
 * under one fixed tag. Each method logs only when IsDevelopmentBuild is set, and that flag is
 * initialized to true.
 */
using UnityEngine;

namespace Assets.Script.Shared
{
    public class DebugLogger
    {
        /// <summary>
        /// Because this is static readonly, the gate is decided once when the type is initialized
        /// and cannot be changed afterwards.
        /// </summary>
        private static readonly bool IsDevelopmentBuild = true;
        private static readonly ILogger Logger = Debug.unityLogger;
        private static readonly string Tag = "World of Heroes";

        public static void Log(object message)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Log, Tag, message);
            }
        }

        public static void Log(object message, Object obj)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Log, Tag, message);
            }
        }

        public static void LogWarning(object message)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Warning, Tag, message);
            }
        }

        public static void LogWarning(object message, Object obj)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Warning, Tag, message);
            }
        }

        public static void LogError(object message)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Error, Tag, message);
            }
        }

        public static void LogError(object message, Object obj)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Error, Tag, message);
            }
        }

        /// <summary>
        /// Exceptions go through Log with LogType.Error, so they appear as tagged error entries.
        /// </summary>
        public static void LogException(System.Exception exception)
        {
            if (IsDevelopmentBuild)
            {
                Logger.Log(LogType.Error, Tag, exception);
            }
        }

        public static void LogException(System.Exception exception, Object obj)
        {
            if (IsDevelopmentBuild)
            {
                // This overload passes obj to the logger as the context object.
                Logger.Log(LogType.Error, Tag, exception, obj);
            }
        }
    }
}
