/*
 * Reads streaming-asset data and answers whether a path is among the embedded streaming files.
 * StreamingConfig is an asset whose serialized dictionary keys list the embedded relative paths.
 * StreamingAssetsProvider loads that config through DM.Resources in the background when it is
 * constructed. It forwards its async load calls to DM.Files and parses protobuf from the loaded
 * bytes itself. Its obsolete callback methods forward to the FileProvider passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using UnityEngine;

namespace NorroVel.DataManager.Provider
{
	[CreateAssetMenu(fileName = "StreamingConfig", menuName = "DataManager/StreamingConfig")]
	public class StreamingConfig : ScriptableObject
	{
		[Serializable]
		public class StreamingEmbeddedDictionary : global::Tools.ClientSerializableDictionary<string, byte>
		{
		}

		[SerializeField]
		private StreamingEmbeddedDictionary _embeddedPathDictionary;

		[SerializeField]
		private string[] _ignorePaths;

		/// <summary>
		/// Only the dictionary keys are checked. With isFullPath, the streaming root is removed,
		/// backslashes become slashes and the first character is dropped. For root "/g/SA", the
		/// path "/g/SA\cfg\a.txt" becomes "\cfg\a.txt", then "/cfg/a.txt", then "cfg/a.txt". A path
		/// equal to the root leaves an empty string, on which Remove(0, 1) throws.
		/// </summary>
		public bool IsFileExits(string filePath, bool isFullPath = false)
		{
			if (isFullPath)
			{
				filePath = filePath.Replace(Application.streamingAssetsPath, "").Replace("\\", "/").Remove(0, 1);
			}

			return _embeddedPathDictionary.ContainsKey(filePath);
		}
	}

	public class StreamingAssetsProvider : ILoadStringSerializeProvider, ILoadSerializeProvider, ILoadBytesSerializeProvider, ILoadBinarySerializeProvider,
		ILoadJsonSerializeProvider, ILoadProtobufSerializeProvider
	{
		private const string STREAMING_CONFIG_PATH = "StreamingConfig";
		private StreamingConfig _streamingConfig;

		#region OBSOLETE

		[Obsolete] private FileProvider _fileProvider;
		[Obsolete] private ServerProvider _serverProvider;

		#endregion

		public StreamingAssetsProvider(FileProvider fileProvider, ServerProvider serverProvider)
		{
			_fileProvider = fileProvider;
			_serverProvider = serverProvider;

			// Fire-and-forget: the config is not ready when the constructor returns, and
			// IsFileExist returns false until it is.
			LoadStreamingConfigAsync().Forget();
		}

		private async UniTaskVoid LoadStreamingConfigAsync()
		{
			var loadedConfig = await DM.Resources.LoadUnityObjectAsync<StreamingConfig>(STREAMING_CONFIG_PATH);

			_streamingConfig = loadedConfig;
		}

		public async UniTask<string> LoadStringAsync(string path)
		{
			return await DM.Files.LoadStringAsync(path);
		}

		public async UniTask<T> LoadJsonAsync<T>(string path)
		{
			return await DM.Files.LoadJsonAsync<T>(path);
		}

		public async UniTask<byte[]> LoadBytesAsync(string path)
		{
			return await DM.Files.LoadBytesAsync(path);
		}

		public async UniTask<T> LoadBinaryAsync<T>(string path)
		{
			return await DM.Files.LoadBinaryAsync<T>(path);
		}

		public async UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, string path) where T : IMessage<T>
		{
			var bytes = await LoadBytesAsync(path);
			// Missing or empty data and parse failures both give default(T) with nothing logged.
			if (bytes == null || bytes.Length == 0)
				return default;
			T result = default;
			try
			{
				result = parser.ParseFrom(bytes);
			}
			catch (Exception)
			{
			}

			return result;
		}

		public bool IsFileExist(string filePath, bool isFullPath = false)
		{
			return _streamingConfig?.IsFileExits(filePath, isFullPath) ?? false;
		}

		#region OBSOLETE

		[Obsolete("Use LoadJsonAsync<T>(string path)")]
		public void LoadJsonAsync<T>(string path, Action<T> onLoaded)
		{
			_fileProvider.LoadJsonAsync(path, onLoaded);
		}

		[Obsolete("Use LoadBinaryAsync<T>(string path)")]
		public void LoadBinaryAsync<T>(string path, Action<T> onLoaded)
		{
			_fileProvider.LoadBinaryAsync(path, onLoaded);
		}

		[Obsolete("Use LoadProtobufAsync<T>(MessageParser<T> parser, string path)")]
		public void LoadProtobufAsync<T>(MessageParser<T> parser, string path, Action<T> onLoaded) where T : IMessage<T>
		{
			// Goes through the obsolete callback overload of LoadBytesAsync, and so through
			// _fileProvider. Unlike the async version, a parse failure is logged before onLoaded
			// receives default.
			LoadBytesAsync(path, bytes =>
			{
				if (bytes == null || bytes.Length == 0)
				{
					onLoaded?.Invoke(default);
					return;
				}

				T result = default;
				try
				{
					result = parser.ParseFrom(bytes);
				}
				catch (Exception exc)
				{
					Debug.LogError("[StreamingAssetsProvider] LoadProtoAsync error: " + exc.Message);
				}

				onLoaded?.Invoke(result);
			});
		}

		[Obsolete("Use LoadStringAsync(string path)")]
		public void LoadStringAsync(string path, Action<string> onLoaded)
		{
			_fileProvider.LoadStringAsync(path, onLoaded);
		}

		[Obsolete("Use LoadBytesAsync(string path, Action<byte[]> onLoaded)")]
		public void LoadBytesAsync(string path, Action<byte[]> onLoaded)
		{
			_fileProvider.LoadBytesAsync(path, onLoaded);
		}

		#endregion
	}
}
