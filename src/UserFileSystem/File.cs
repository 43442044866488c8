/*
 * Static facade that forwards each file operation unchanged to a platform implementation. The
 * FilePlatform property creates a new FileOtherPlatforms instance on every access, so this class
 * keeps no state between calls. The read and write methods are internal, while the existence,
 * delete, path and timestamp methods are public.
 */
using System;
using System.Threading.Tasks;

namespace UserFileSystem
{
    public static class File
    {
        private static IFilePlatform FilePlatform => new FileOtherPlatforms();

        internal static void WriteAllText(string newFilePath, string contents)
        {
            FilePlatform.WriteAllText(newFilePath, contents);
        }
        internal static void WriteAllBytes(string newFilePath, byte[] contents)
        {
            FilePlatform.WriteAllBytes(newFilePath, contents);
        }

        internal static string ReadAllText(string p)
        {
            return FilePlatform.ReadAllText(p);
        }

        /// <summary>
        /// Awaits the platform task, so any exception from the platform read surfaces when the
        /// returned task is awaited.
        /// </summary>
        internal static async Task<string> ReadAllTextAsync(string p)
        {
            return await FilePlatform.ReadAllTextAsync(p);
        }

        internal static byte[] ReadAllBytes(string p)
        {
            return FilePlatform.ReadAllBytes(p);
        }

        public static bool Exists(string filePath)
        {
            return (FilePlatform.Exists(filePath));
        }

        public static void Delete(string filePath)
        {
            FilePlatform.Delete(filePath);
        }

        public static void ExistPath(string filePath)
        {
            FilePlatform.ExistPath(filePath);
        }

        public static DateTime GetLastWriteTime(string filePath)
        {
            return FilePlatform.GetLastWriteTime(filePath);
        }
    }
}
