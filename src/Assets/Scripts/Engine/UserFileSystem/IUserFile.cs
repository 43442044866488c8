namespace Assets.Scripts.Engine.UserFileSystem
{
    /// <summary>
    /// A small store of named values ("files") that live as long as the app's data.
    /// </summary>
    interface IUserFile
    {
        void SetString(string fileName, string data);

        string GetString(string fileName);

        string GetString(string fileName, string defaultData);

        void SetFloat(string fileName, float data);

        float GetFloat(string fileName);

        float GetFloat(string fileName, float defaultData);

        void SetInt(string fileName, int data);

        int GetInt(string fileName);

        int GetInt(string fileName, int defaultData);

        void DeleteAll();

        void Save();

        void Delete(string fileName);
    }
}
