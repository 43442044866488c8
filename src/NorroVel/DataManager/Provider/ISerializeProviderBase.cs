namespace NorroVel.DataManager.Provider
{
    /// <summary>
    /// Marks a provider that loads; the load interfaces for each data form derive from it.
    /// </summary>
    public interface ILoadSerializeProvider
    {
    }

    /// <summary>
    /// Marks a provider that saves; the save interfaces for each data form derive from it.
    /// </summary>
    public interface ISaveSerializeProvider
    {
    }
}
