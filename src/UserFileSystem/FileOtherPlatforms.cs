/*
 * Implements the file calls of IFilePlatform by handing each one straight to System.IO's File,
 * Directory and Path. It adds no caching, locking or path changes, so each path is used as given
 * and every library exception reaches the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace UserFileSystem
{
    /// <summary>
    /// The platforms with a plain file system: every call goes to System.IO.
    /// </summary>
    public class FileOtherPlatforms : IFilePlatform
    {
        public void WriteAllText(string filePath, string contents)
        {
            // File.WriteAllText creates or overwrites the file but throws if its folder is
            // missing, so a caller that may write into a new folder calls ExistPath first.
            System.IO.File.WriteAllText(filePath, contents);
        }

        public void WriteAllBytes(string filePath, byte[] contents)
        {
            System.IO.File.WriteAllBytes(filePath, contents);
        }

        public string ReadAllText(string filePath)
        {
            return System.IO.File.ReadAllText(filePath);
        }

        public Task<string> ReadAllTextAsync(string filePath)
        {
            return System.IO.File.ReadAllTextAsync(filePath);
        }

        public byte[] ReadAllBytes(string filePath)
        {
            return System.IO.File.ReadAllBytes(filePath);
        }

        public bool Exists(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }

        public void Delete(string filePath)
        {
            System.IO.File.Delete(filePath);
        }

        /// <summary>
        /// A bare file name has no folder, and nothing is made for it.
        /// </summary>
        public void ExistPath(string filePath)
        {
            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder) && !System.IO.Directory.Exists(folder))
            {
                // CreateDirectory also makes every missing parent, so "saves/a/b.json" gets both
                // saves and saves/a.
                System.IO.Directory.CreateDirectory(folder);
            }
        }

        public DateTime GetLastWriteTime(string filePath)
        {
            return System.IO.File.GetLastWriteTime(filePath);
        }
    }
}
