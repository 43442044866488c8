// Stand-in for UnityEngine's Application (and UnityEngine.Device.Application): paths, platform
// and build flags, Quit (read by the host through EngineLoop.QuitRequested / ExitCode), and the
// log / low-memory / deep-link / quitting events. Also RuntimePlatform and NetworkReachability.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;
        public static event LowMemoryCallback lowMemory;
        public static event Action<string> deepLinkActivated;
        public static event Action quitting;

        // ---- flags (settable by the host and tests; the game only reads them) ---------------

        public static bool isPlaying => true;

        public static bool isEditor => false;

        // True when the command line (EngineLoop.CommandLineArgs) has -batchmode, unless set.
        public static bool isBatchMode
        {
            get
            {
                if (s_BatchMode.HasValue) return s_BatchMode.Value;
                foreach (var a in EngineLoop.CommandLineArgs ?? Array.Empty<string>())
                    if (string.Equals(a, "-batchmode", StringComparison.OrdinalIgnoreCase)) return true;
                return false;
            }
            set => s_BatchMode = value;
        }
        static bool? s_BatchMode;

        public static bool isMobilePlatform { get; set; }

        public static RuntimePlatform platform { get; set; } = DefaultPlatform();

        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "WorldOfHeroes";
        public static string companyName { get; set; } = "DefaultCompany";

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // The URL the app was opened with (deep link); empty when none.
        public static string absoluteURL { get; set; } = string.Empty;

        static RuntimePlatform DefaultPlatform()
        {
            if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
            if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
            return RuntimePlatform.LinuxPlayer;
        }

        // ---- paths ---------------------------------------------------------------------------

        // $UNITY_PERSISTENT_DATA_PATH, else ~/.config/unity3d/<company>/<product>; created on use.
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                string path = !string.IsNullOrEmpty(env)
                    ? env
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The temp folder for this product; created on use.
        public static string temporaryCachePath
        {
            get
            {
                var path = Path.Combine(Path.GetTempPath(), "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The player's data folder: $UNITY_DATA_PATH, else <program folder>/<product>_Data (not
        // the repo, so files the game writes there stay out of Assets/).
        public static string dataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                return !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, productName + "_Data");
            }
        }

        // <Assets>/StreamingAssets, with <Assets> from AssetsPath.
        public static string streamingAssetsPath => Path.Combine(AssetsPath, "StreamingAssets");

        // The repo's Assets folder: $UNITY_ASSETS_PATH, else the first folder named Assets found
        // walking up from the program folder, then from the current folder.
        internal static string AssetsPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_ASSETS_PATH");
                if (!string.IsNullOrEmpty(env)) return env;
                if (s_FoundAssets != null) return s_FoundAssets;
                s_FoundAssets = FindAssetsUpwards(AppContext.BaseDirectory)
                                ?? FindAssetsUpwards(Directory.GetCurrentDirectory())
                                ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets");
                return s_FoundAssets;
            }
        }
        static string s_FoundAssets;

        static string FindAssetsUpwards(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        // ---- actions -------------------------------------------------------------------------

        public static void Quit() => Quit(0);

        // Asks the loop to quit at the end of the frame with that exit code.
        public static void Quit(int exitCode) => EngineLoop.RequestQuit(exitCode);

        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");

        // ---- raising (engine side) -----------------------------------------------------------

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler == null) return;
            foreach (LogCallback h in handler.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { EngineLoop.LogWriter?.WriteLine("[Exception] in logMessageReceived: " + e); }
            }
        }

        internal static void RaiseQuitting()
        {
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void RaiseLowMemory() => lowMemory?.Invoke();

        internal static void RaiseDeepLink(string url)
        {
            absoluteURL = url ?? string.Empty;
            deepLinkActivated?.Invoke(absoluteURL);
        }

        internal static void ResetState()
        {
            lowMemory = null;
            deepLinkActivated = null;
            quitting = null;
            absoluteURL = string.Empty;
        }
    }
}

namespace UnityEngine.Device
{
    // Stand-in for UnityEngine.Device.Application: the same answers as UnityEngine.Application.
    public static class Application
    {
        public static NetworkReachability internetReachability => UnityEngine.Application.internetReachability;
    }
}
