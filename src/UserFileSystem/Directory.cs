namespace UserFileSystem
{
    /// <summary>
    /// Folder calls beside File, answered by System.IO.
    /// </summary>
    public static class Directory
    {
        public static bool Exists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Makes every missing folder along the path; an existing one is left as it is.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }
    }
}
