// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) and the parts of
// UnityEngine.ResourceManagement that src names. Plain: this program takes the "builtin" world
// content path and has no content catalogs or asset bundles, so every load completes at once
// with Status = Failed and an OperationException saying Addressables are not available, and
// callers take their error branch. The id transform and the handles' bookkeeping are kept.
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly ResourceManager s_ResourceManager = new ResourceManager();

        // Maps a location to the id that is actually loaded.
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        public static ResourceManager ResourceManager => s_ResourceManager;

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
            => AsyncOperationHandle<IResourceLocator>.Failed("content catalog '" + catalogPath + "'");

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location)
            => AsyncOperationHandle<TObject>.Failed("asset '" + location?.InternalId + "'");

        public static AsyncOperationHandle DownloadDependenciesAsync(IList<IResourceLocation> locations, bool autoReleaseHandle = false)
        {
            var handle = (AsyncOperationHandle)AsyncOperationHandle<object>.Failed("dependencies");
            if (autoReleaseHandle) Release(handle);
            return handle;
        }

        // No locator is ever added, so there is nothing to remove.
        public static void RemoveResourceLocator(IResourceLocator locator)
        {
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            handle.m_Operation.released = true;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        object Data { get; }
        bool HasDependencies { get; }
        IList<IResourceLocation> Dependencies { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class AssetBundleRequestOptions
    {
        public bool UseUnityWebRequestForLocalBundles { get; set; }

        // Bytes still to download for the bundle; nothing can be downloaded here.
        public virtual long ComputeSize(IResourceLocation location, ResourceManager resourceManager) => 0;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2,
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
    }

    internal sealed class AddressablesOperation
    {
        public AsyncOperationStatus status;
        public Exception exception;
        public object result;
        public bool released;
    }

    public struct AsyncOperationHandle
    {
        internal AddressablesOperation m_Operation;

        internal AsyncOperationHandle(AddressablesOperation operation)
        {
            m_Operation = operation;
        }

        public bool IsValid() => m_Operation != null && !m_Operation.released;

        public bool IsDone => m_Operation != null && m_Operation.status != AsyncOperationStatus.None;

        public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;

        public Exception OperationException => m_Operation?.exception;

        public object Result => m_Operation?.result;

        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AddressablesOperation m_Operation;

        internal static AsyncOperationHandle<TObject> Failed(string what) => new AsyncOperationHandle<TObject>
        {
            m_Operation = new AddressablesOperation
            {
                status = AsyncOperationStatus.Failed,
                exception = new InvalidOperationException("Addressables are not available: cannot load " + what + "."),
            },
        };

        public bool IsValid() => m_Operation != null && !m_Operation.released;

        public bool IsDone => m_Operation != null && m_Operation.status != AsyncOperationStatus.None;

        public AsyncOperationStatus Status => m_Operation?.status ?? AsyncOperationStatus.None;

        public Exception OperationException => m_Operation?.exception;

        public TObject Result => m_Operation?.result is TObject value ? value : default;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.m_Operation);
    }
}
