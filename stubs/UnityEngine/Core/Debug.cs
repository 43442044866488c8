// Stand-in for UnityEngine's Debug, ILogger and LogType: log lines go to EngineLoop.LogWriter
// (the console by default) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public interface ILogger
    {
        void Log(LogType logType, string tag, object message);
        void Log(LogType logType, string tag, object message, Object context);
    }

    public static class Debug
    {
        sealed class Logger : ILogger
        {
            public void Log(LogType logType, string tag, object message) => Write(logType, tag + ": " + Text(message), null);

            public void Log(LogType logType, string tag, object message, Object context) => Log(logType, tag, message);
        }

        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write(LogType.Log, Text(message), null);
        /// <summary>
        /// Here and in the other overloads taking an Object, the context is dropped, while Unity
        /// uses it to tie the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);

        public static void LogWarning(object message) => Write(LogType.Warning, Text(message), null);
        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message) => Write(LogType.Error, Text(message), null);
        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? string.Empty);
        }

        static string Text(object message)
        {
            if (message == null) return "Null";
            if (message is Exception e) return e.ToString();
            return message.ToString();
        }

        static readonly object s_Lock = new object();

        static void Write(LogType type, string condition, string stackTrace)
        {
            var writer = EngineLoop.LogWriter;
            if (writer != null)
            {
                string prefix = type switch
                {
                    LogType.Warning => "[Warning] ",
                    LogType.Error => "[Error] ",
                    LogType.Assert => "[Assert] ",
                    LogType.Exception => "[Exception] ",
                    _ => string.Empty,
                };
                lock (s_Lock)
                {
                    writer.WriteLine(prefix + condition);
                    if (!string.IsNullOrEmpty(stackTrace)) writer.WriteLine(stackTrace);
                }
            }
            // As in Unity, logMessageReceived is raised on the main thread: a line logged from
            // another thread reaches it through the loop.
            var main = EngineLoop.MainThread;
            if (main != null && main != System.Threading.Thread.CurrentThread)
                EngineLoop.Post(() => Application.RaiseLogMessage(condition, stackTrace ?? string.Empty, type));
            else
                Application.RaiseLogMessage(condition, stackTrace ?? string.Empty, type);
        }
    }
}
