/*
 * Save counterparts of the load providers, one per format, each extending ISaveSerializeProvider.
 * Both the UniTask overloads and the callback overloads report success as a bool.
 */
using Google.Protobuf;
using System;

using Cysharp.Threading.Tasks;

namespace NorroVel.DataManager.Provider
{
    public interface ISaveStringSerializeProvider : ISaveSerializeProvider
    {
        UniTask<bool> SaveStringAsync(string path, string subject);

        void SaveStringAsync(string path, string subject, Action<bool> onSaved);
    }

    public interface ISaveJsonSerializeProvider : ISaveSerializeProvider
    {
        UniTask<bool> SaveJsonAsync<T>(string path, T obj);

        void SaveJsonAsync<T>(string path, T obj, Action<bool> onSaved);
    }

    public interface ISaveBinarySerializeProvider : ISaveSerializeProvider
    {
        UniTask<bool> SaveBinaryAsync<T>(string path, T obj);

        void SaveBinaryAsync<T>(string path, T obj, Action<bool> onSaved);
    }

    public interface ISaveBytesSerializeProvider : ISaveSerializeProvider
    {
        UniTask<bool> SaveBytesAsync(string path, byte[] bytes);

        void SaveBytesAsync(string path, byte[] bytes, Action<bool> onSaved);
    }

    /// <summary>
    /// The argument order differs from the other savers: the object comes first, then the path. The
    /// constraint is the non-generic IMessage, unlike the loader's IMessage&lt;T&gt;, because
    /// saving takes no parser.
    /// </summary>
    public interface ISaveProtobufSerializeProvider : ISaveSerializeProvider
    {
        UniTask<bool> SaveProtobufAsync<T>(T obj, string path) where T : IMessage;

        void SaveProtobufAsync<T>(T obj, string path, Action<bool> onSaved) where T : IMessage;
    }
}
