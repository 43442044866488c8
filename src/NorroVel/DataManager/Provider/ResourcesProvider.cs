/*
 * Loads assets from Unity's Resources folders by path and turns text assets into strings, byte
 * arrays, JSON objects, BinaryFormatter objects or protobuf messages. The methods that return
 * their result answer a null or empty path with null or default before touching Resources. The
 * typed loaders are layered: JSON, binary and protobuf loading fetch a TextAsset through
 * LoadString/LoadBytes or their UniTask versions, then deserialize the text or bytes. The obsolete
 * callback overloads follow the same layering but run Resources.LoadAsync inside LoaderCoroutine,
 * started through CoroutineManager, and hand the result to an onLoaded delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Cysharp.Threading.Tasks;
using NorroVel.Tools;
using Google.Protobuf;
using Newtonsoft.Json;
using UnityEngine;

namespace NorroVel.DataManager.Provider {

public class ResourcesProvider : ILoadStringSerializeProvider, ILoadSerializeProvider, ILoadBytesSerializeProvider, ILoadBinarySerializeProvider, ILoadJsonSerializeProvider, ILoadProtobufSerializeProvider
{
    /// <summary>
    /// Loads every asset of type T under the given Resources folder; a null or empty path gives
    /// null, while a path with no matching assets gives the empty array Resources.LoadAll returns.
    /// </summary>
    public T[] LoadUnityObjects<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        return Resources.LoadAll<T>(path);
    }

    public T LoadUnityObject<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// Synchronous protobuf load built on LoadBytes. Parse exceptions reach the caller here,
    /// whereas LoadProtobufAsync catches them and returns default.
    /// </summary>
    public T LoadProto<T>(MessageParser<T> parser, string path) where T : IMessage<T>
    {
        if (string.IsNullOrEmpty(path))
        {
            return default;
        }
        byte[] bytes = LoadBytes(path);
        // A zero-length file returns default(T) rather than the all-defaults message ParseFrom
        // would build from no bytes.
        if (bytes == null || bytes.Length == 0)
        {
            return default(T);
        }
        return parser.ParseFrom(bytes);
    }

    /// <summary>
    /// One static formatter is shared by every instance and every binary load, both awaitable and
    /// callback-based.
    /// </summary>
    private static readonly BinaryFormatter _binaryFormatter = new BinaryFormatter();
    public string LoadString(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        TextAsset textAsset = Resources.Load<TextAsset>(path);
        return textAsset?.text ?? null;
    }

    public byte[] LoadBytes(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        TextAsset textAsset = Resources.Load<TextAsset>(path);
        // Gives the raw contents of the text asset, so binary payloads must be stored where
        // Resources imports them as a TextAsset.
        return textAsset != null ? textAsset.bytes : null;
    }

    public async Cysharp.Threading.Tasks.UniTask<T> LoadUnityObjectAsync<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        // The await binds before the cast, so a missing asset or one of another type comes back as
        // null.
        return await Resources.LoadAsync<T>(path) as T;
    }

    public async Cysharp.Threading.Tasks.UniTask<T> LoadJsonAsync<T>(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return default;
        }
        string jsonText = await LoadStringAsync(path);
        if (jsonText == null)
        {
            return default(T);
        }
        return JsonConvert.DeserializeObject<T>(jsonText);
    }

    public async Cysharp.Threading.Tasks.UniTask<T> LoadBinaryAsync<T>(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return default;
        }
        byte[] bytes = await LoadBytesAsync(path);
        if (bytes == null || bytes.Length == 0)
        {
            return default(T);
        }
        await using MemoryStream ms = new MemoryStream(bytes);
        T result = default(T);
        try
        {
            // An object of some type other than T makes this cast throw. That exception is caught
            // below, so a type mismatch and a corrupt stream both return default(T).
            result = (T)_binaryFormatter.Deserialize(ms);
        }
        catch (Exception ex)
        {
            result = default(T);
        }
        ms.Close();
        await ms.DisposeAsync();
        return result;
    }

    public async Cysharp.Threading.Tasks.UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, string path) where T : IMessage<T>
    {
        if (string.IsNullOrEmpty(path))
        {
            return default;
        }
        byte[] bytes = await LoadBytesAsync(path);
        if (bytes == null || bytes.Length == 0)
        {
            return default(T);
        }
        try
        {
            // Any parse failure is caught below and turns into default(T), so callers cannot tell
            // a bad file from a missing one.
            return parser.ParseFrom(bytes);
        }
        catch (Exception ex)
        {
            return default(T);
        }
    }

    public async Cysharp.Threading.Tasks.UniTask<string> LoadStringAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        TextAsset textAsset = await Resources.LoadAsync<TextAsset>(path) as TextAsset;
        return textAsset?.text ?? null;
    }

    public async Cysharp.Threading.Tasks.UniTask<byte[]> LoadBytesAsync(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        TextAsset textAsset = await Resources.LoadAsync<TextAsset>(path) as TextAsset;
        return textAsset?.bytes ?? null;
    }

    [Obsolete("Use LoadUnityObjectAsync<T>(string path) instead")]
    public void LoadUnityObjectAsync<T>(string path, Action<T> onLoaded) where T : UnityEngine.Object
    {
        // The callback runs once, after the load request finishes, and receives null if nothing of
        // type T exists at the path.
        CoroutineManager.StartCoroutineStatic(LoaderCoroutine(path, delegate(T asset)
        {
            onLoaded?.Invoke(asset);
        }));
    }

    [Obsolete("Use LoadJsonAsync<T>(string path) instead")]
    public void LoadJsonAsync<T>(string path, Action<T> onLoaded)
    {
        LoadStringAsync(path, delegate (string s)
        {
            // A missing asset short-circuits to default, as LoadJsonAsync(path) does.
            onLoaded?.Invoke(s == null ? default(T) : JsonConvert.DeserializeObject<T>(s));
        });
    }

    [Obsolete("Use LoadBinaryAsync<T>(string path) instead")]
    public void LoadBinaryAsync<T>(string path, Action<T> onLoaded)
    {
        // As in the awaitable version, null bytes from a missing asset yield default. A deserialize
        // exception escapes before onLoaded runs, so the callback
        // is never invoked in that case.
        LoadBytesAsync(path, delegate (byte[] bytes)
        {
            // Only null is screened here; a zero-length array goes on to Deserialize.
            if (bytes == null)
            {
                onLoaded?.Invoke(default(T));
                return;
            }
            MemoryStream stream = new MemoryStream(bytes);
            T result = default(T);
            try
            {
                result = (T)_binaryFormatter.Deserialize(stream);
            }
            finally
            {
                // Closing in finally releases the stream even when Deserialize throws.
                stream.Close();
            }
            onLoaded?.Invoke(result);
        });
    }

    [Obsolete("Use LoadProtobufAsync<T>(MessageParser<T> parser, string path) instead")]
    public void LoadProtobufAsync<T>(MessageParser<T> parser, string path, Action<T> onLoaded) where T : IMessage<T>
    {
        // Captured by the delegate below; it stays default when ParseFrom throws, and the callback
        // still runs with that value.
        T result = default;
        LoadBytesAsync(path, delegate (byte[] bytes)
        {
            try
            {
                result = parser.ParseFrom(bytes);
            }
            catch (Exception ex)
            {
            }
            onLoaded?.Invoke(result);
        });
    }

    [Obsolete("Use LoadStringAsync(string path) instead")]
    public void LoadStringAsync(string path, Action<string> onLoaded)
    {
        CoroutineManager.StartCoroutineStatic(LoaderCoroutine<TextAsset>(path, delegate(TextAsset asset)
        {
            // A missing asset becomes a null string. The JSON callback overload relies on this to
            // short-circuit to default.
            onLoaded?.Invoke((asset != null) ? asset.text : null);
        }));
    }

    [Obsolete("Use LoadBytesAsync(string path) instead")]
    public void LoadBytesAsync(string path, Action<byte[]> onLoaded)
    {
        CoroutineManager.StartCoroutineStatic(LoaderCoroutine<TextAsset>(path, delegate(TextAsset asset)
        {
            onLoaded?.Invoke((asset != null) ? asset.bytes : null);
        }));
    }

    [Obsolete("Use LoadUnityObjectAsync<T>(string path) instead")]
    private IEnumerator LoaderCoroutine<T>(string path, Action<T> onLoaded) where T : UnityEngine.Object
    {
        // Unlike the awaitable loaders, this path does not check for a null or empty path before
        // calling Resources.
        ResourceRequest request = Resources.LoadAsync<T>(path);
        while (!request.isDone)
        {
            // Yielding the request lets Unity resume the coroutine when loading finishes. The loop
            // then rechecks isDone before continuing.
            yield return request;
        }
        // The as-cast gives null for a missing asset or one that is not a T, so each callback must
        // handle null.
        onLoaded?.Invoke(request.asset as T);
    }
}

}
