/*
 * Static entry point that owns one shared instance of each data provider and offers helpers that
 * copy data from streaming assets into local files. Initialize must run before any other member,
 * because every provider property starts null and the copy helpers use Streaming and Files
 * directly. The streaming provider is built from the file and server providers, so those two are
 * created first. The async copy helpers check that the source exists, can delete the target along
 * with its .tmp sibling, read through Streaming, write through Files and return what was read. The
 * obsolete callback variants work on plain file paths instead.
 */
using NorroVel.DataManager.Provider;
using NorroVel.Tools.Extensions;
using System;
using System.IO;
using Cysharp.Threading.Tasks;

namespace NorroVel.DataManager
{
    public static class DM
    {
        public static string PersistentPath => "";

        public static FileProvider Files { get; private set; }
        public static Provider.ResourcesProvider Resources { get; private set; }
        public static Provider.ServerProvider Server { get; private set; }
        public static Provider.StreamingAssetsProvider Streaming { get; private set; }
        
        public static Order.OrderTask OrderTask { get; private set; }

        /// <summary>
        /// Replaces every provider with a fresh instance, so calling it again drops the references
        /// to the previous ones.
        /// </summary>
        public static void Initialize()
        {
            Files = new FileProvider();
            Resources = new Provider.ResourcesProvider();
            Server = new Provider.ServerProvider();
            Streaming = new Provider.StreamingAssetsProvider(Files, Server);
            OrderTask = new Order.OrderTask();
        }
        
        /// <summary>
        /// Ensures each named folder exists by calling the CreateDirectoryIfNull extension on it;
        /// an empty argument list does nothing.
        /// </summary>
        public static void InitFolder(params string[] folders)
        {
            foreach (var folder in folders)
            {
                folder.CreateDirectoryIfNull();
            }
        }

        /// <summary>
        /// Returns null when the streaming source is missing. With replace false, the existing
        /// target is not removed first, and SaveBytesAsync still writes over it. The returned bytes
        /// are the source contents whatever the save result, because that result is ignored; an
        /// empty source writes nothing but still returns its bytes.
        /// </summary>
        public static async UniTask<byte[]> CopyFileFromStreamingAsync(string from, string to, bool replace)
        {
            if (!Streaming.IsFileExist(from)) return null;

            if (replace && Files.Exist(to)) Files.Remove(to);

            var bytes = await Streaming.LoadBytesAsync(from);
            await Files.SaveBytesAsync(to, bytes);
            return bytes;
        }

        /// <summary>
        /// Reads the source as JSON into T and stores it with BinaryFormatter, so the target holds
        /// binary data, not JSON. Returns default(T) when the source is missing, and the
        /// deserialized value even if saving fails.
        /// </summary>
        public static async UniTask<T> CopyJsonFromStreamingToBinary<T>(string from, string to, bool replace)
        {
            if (!Streaming.IsFileExist(from)) return default(T);

            if (replace && Files.Exist(to)) Files.Remove(to);

            var json = await Streaming.LoadJsonAsync<T>(from);
            await Files.SaveBinaryAsync<T>(to, json);
            return json;
        }
        
        /// <summary>
        /// Works on file-system paths directly and reports false through endCallback when the
        /// source is missing, or when the target exists and replace is false. The copy runs
        /// synchronously, then onLoaded is fed asynchronously from the source, so endCallback(true)
        /// normally fires before onLoaded.
        /// </summary>
        [Obsolete("Use CopyFileFromStreamingAsync")]
        public static void CopyFileFromStreaming(string from, string to, bool replace,
            Action<bool> endCallback = null, Action<byte[]> onLoaded = null)
        {
            if (!File.Exists(from))
            {
                endCallback?.Invoke(false);
                return;
            }

            if (File.Exists(to))
            {
                if (replace) File.Delete(to);
                else
                {
                    endCallback?.Invoke(false);
                    return;
                }
            }

            File.Copy(from, to);

            Files.LoadBytesAsync(from, onLoaded);

            endCallback?.Invoke(true);
        }

        [Obsolete("Use CopyFileFromStreamingAsync")]
        public static void CopyJsonFromStreamingToBinary<T>(string from, string to, bool replace,
            Action<bool> endCallback = null, Action<T> onLoaded = null)
        {
            if (!File.Exists(from))
            {
                endCallback?.Invoke(false);
                return;
            }

            if (File.Exists(to))
            {
                if (replace) File.Delete(to);
                else
                {
                    endCallback?.Invoke(false);
                    return;
                }
            }

            // Chains load and save through callbacks: onLoaded and endCallback run only after
            // saving ends, and endCallback receives the save result.
            Files.LoadJsonAsync<T>(from, result =>
            {
                Files.SaveBinaryAsync(to, result, resultSaving =>
                {
                    onLoaded?.Invoke(result);
                    endCallback?.Invoke(resultSaving);
                });
            });
        }
    }
}
