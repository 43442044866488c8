/*
 * Saved progress data that can reset itself to its default state.
 */
namespace SaveData.DataStorage
{
    public interface IDataProgress
    {
        void InitializeDefault();
    }
}
