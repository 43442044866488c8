/*
 * Holds one lazily created bootstrap object and can create on-disk folders: a settings cache
 * folder under the application data path, and the parent folder of a path that depends on whether
 * the player runs on iPhone. Run returns at once when _isLoaded is set.
 */
using System.IO;
using Assets.Scripts.Engine;



using UnityEngine;

namespace Assets.Script
{
    public class Bootstraper
    {
        private static Bootstraper _instance;

        private bool _isLoaded;

        string savepath;

        public static Bootstraper Instance
        {
            get
            {
                // The first read creates the instance and stores it, and each later read returns
                // that stored object.
                return _instance ?? (_instance = new Bootstraper());
            }
        }
        private string LogFilePath
        {
            get
            {
                // iPhone players use persistentDataPath and other platforms use dataPath; each
                // read also overwrites savepath with the chosen path.
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    savepath = Application.persistentDataPath;
                }
                else
                {
                    savepath = Application.dataPath;
                }
                return savepath;
            }
        }

        public void Run()
        {
            if (_isLoaded)
            {
                return;
            }

        }

        

        /// <summary>
        /// Создание всех корневых папок
        /// </summary>
        private void InitResourcesFolders()
        {
            // корневая
            var cacheFolder = Application.dataPath + "/Cache/Setting";
            if (!UserFileSystem.Directory.Exists(cacheFolder))
            {
                UserFileSystem.Directory.CreateDirectory(cacheFolder);
            }
            
            // для логов
            var logFolder = Path.GetDirectoryName(LogFilePath);
            // GetDirectoryName gives the parent of the chosen path, so for a dataPath of
            // /game/App_Data/Assets the folder checked and created is /game/App_Data.
            if (!UserFileSystem.Directory.Exists(logFolder))
            {
                UserFileSystem.Directory.CreateDirectory(logFolder);
            }           
        }
    }
}
