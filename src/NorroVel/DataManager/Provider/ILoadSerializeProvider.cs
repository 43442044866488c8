/*
 * Load contracts, one per data format (string, JSON, binary, raw bytes and protobuf), each
 * extending ILoadSerializeProvider. Each format offers an awaitable UniTask overload and a
 * callback overload that take the same path.
 */
using Google.Protobuf;
using System;

using Cysharp.Threading.Tasks;
using Object = UnityEngine.Object;

namespace NorroVel.DataManager.Provider
{
    public interface ILoadStringSerializeProvider : ILoadSerializeProvider
    {
        UniTask<string> LoadStringAsync(string path);

        void LoadStringAsync(string path, Action<string> onLoaded);
    }

    public interface ILoadJsonSerializeProvider : ILoadSerializeProvider
    {
        UniTask<T> LoadJsonAsync<T>(string path);

        void LoadJsonAsync<T>(string path, Action<T> onLoaded);
    }

    public interface ILoadBinarySerializeProvider : ILoadSerializeProvider
    {
        UniTask<T> LoadBinaryAsync<T>(string path);

        void LoadBinaryAsync<T>(string path, Action<T> onLoaded);
    }

    public interface ILoadBytesSerializeProvider : ILoadSerializeProvider
    {
        UniTask<byte[]> LoadBytesAsync(string path);

        void LoadBytesAsync(string path, Action<byte[]> onLoaded);
    }

    /// <summary>
    /// Protobuf loading needs the caller's MessageParser&lt;T&gt;, passed before the path, and T
    /// must implement IMessage&lt;T&gt; so that the parser and the message type match.
    /// </summary>
    public interface ILoadProtobufSerializeProvider : ILoadSerializeProvider
    {
        UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, string path) where T : IMessage<T>;

        void LoadProtobufAsync<T>(MessageParser<T> parser, string path, Action<T> onLoaded) where T : IMessage<T>;
    }
}
