// Stand-in for UnityEngine's ISerializationCallbackReceiver: JsonUtility, Resources and
// Instantiate call OnBeforeSerialize before reading an object's fields and OnAfterDeserialize
// after writing them.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
