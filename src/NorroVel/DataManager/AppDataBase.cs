/*
 * Builds the saves folder path from DM.PersistentPath plus the main folder and saves subfolder
 * that a subclass supplies, then passes that path to DM.InitFolder.
 */
using System.IO;

namespace NorroVel.DataManager
{
	public abstract class AppDataBase<T> where T : IScriptablePaths
	{
		protected T _filePaths;
		
		public string SavesPath { get; private set; }
		
		protected abstract T GetScriptablePaths();
		
		public virtual void Initialize()
		{
			_filePaths = GetScriptablePaths();
			
			string persistentPath = DM.PersistentPath;

			SavesPath = Path.Combine(persistentPath, _filePaths.MainFolder, _filePaths.SavesSubfolder);
        
			DM.InitFolder(SavesPath);
		}
	}
}
