using System.IO;

namespace NorroVel.Tools.Extensions
{
    public static class FileExtensions
    {
        /// <summary>
        /// Creates the folder, with any missing parents, when it does not exist yet.
        /// </summary>
        public static void CreateDirectoryIfNull(this string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
