using System;
using System.Threading.Tasks;

namespace UserFileSystem
{
    /// <summary>
    /// The file calls one platform answers; File forwards to it.
    /// </summary>
    public interface IFilePlatform
    {
        void WriteAllText(string filePath, string contents);

        void WriteAllBytes(string filePath, byte[] contents);

        string ReadAllText(string filePath);

        Task<string> ReadAllTextAsync(string filePath);

        byte[] ReadAllBytes(string filePath);

        bool Exists(string filePath);

        void Delete(string filePath);

        /// <summary>
        /// Makes sure the folder that holds filePath exists.
        /// </summary>
        void ExistPath(string filePath);

        DateTime GetLastWriteTime(string filePath);
    }
}
