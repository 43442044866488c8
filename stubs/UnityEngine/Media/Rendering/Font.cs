// Stand-in for UnityEngine.Font: a plain font asset. This machine offers no OS font files to
// the game, so GetPathsToOSFonts is empty.
using System;

namespace UnityEngine
{
    public class Font : Object
    {
        Font() { }

        // A font read from a file: the name is the file's name without extension.
        public Font(string name)
        {
            this.name = System.IO.Path.GetFileNameWithoutExtension(name ?? string.Empty);
        }

        public static string[] GetPathsToOSFonts() => Array.Empty<string>();
    }
}
