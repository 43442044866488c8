using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using NorroVel.Tools;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;
using NorroVel.FirebasePerfomance;
using Google.Protobuf;
using Newtonsoft.Json;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace NorroVel.DataManager.Provider
{
    public class ServerProvider : ILoadBytesSerializeProvider, ILoadSerializeProvider, ILoadJsonSerializeProvider, ILoadStringSerializeProvider, ILoadProtobufSerializeProvider
    {
        protected static readonly Dictionary<string, ServiceData> ServiceDatas = new();
        public const string DEFAULT_SERVICE_ID = "Default Service";
        protected class ServiceData
        {
            public List<string> Hosts { get; set; } = new List<string>();
            public string DbPrefix { get; set; }
            public string DbPostfix { get; set; }
        }
        
        protected class ServerRequestResult
        {
            public bool IsSuccess;
            public string ResultString = string.Empty;
            public byte[] ResultBytes;
        }
        
        private const string HEAD = "HEAD";
        private const string POST = "POST";
        private const string GET = "GET";

        public static event Action<string> OnSuccessHost;
        
        [Obsolete]
        protected static readonly YieldInstruction YieldWaitForSecond = new WaitForSeconds(0.1f); 
        
        private const string LAST_MODIFIED = "Last-Modified"; 
        
        #region Hosts
        
        
        public static void InitializeDatabases(IEnumerable<string> hosts, string dbPrefix, string dbPostfix, string serviceId = DEFAULT_SERVICE_ID)
        {
            var serviceData = new ServiceData()
            {
                Hosts = hosts.ToList(),
                DbPrefix = dbPrefix,
                DbPostfix = dbPostfix
            };
            
            ServiceDatas[serviceId] = serviceData;
        }

        public static void SetDatabaseHosts(IEnumerable<string> hosts, string serviceId = DEFAULT_SERVICE_ID)
        {
            ServiceDatas[serviceId].Hosts = hosts.ToList();
        }
        
        public static void SetDatabasePostfix(string dbPostfix, string serviceId = DEFAULT_SERVICE_ID)
        {
            ServiceDatas[serviceId].DbPostfix = dbPostfix;
        }
        
        public static void SetDatabasePrefix(string dbPrefix, string serviceId = DEFAULT_SERVICE_ID)
        {
            ServiceDatas[serviceId].DbPrefix = dbPrefix;
        }
        
        public static void SetCurrentHost(string host, string serviceId = DEFAULT_SERVICE_ID)
        {
            if (string.IsNullOrEmpty(host))
            {
                return;
            }
            
            if (!ServiceDatas.TryGetValue(serviceId, out var serviceData))
            {
                return;
            }
            
            if(serviceData.Hosts[0] == host)
            {
                return;
            }
            
            serviceData.Hosts.Remove(host);
            serviceData.Hosts.Insert(0, host);
        }
        
        public static List<string> GetDatabaseHosts(string serviceId = DEFAULT_SERVICE_ID)
        {
            return ServiceDatas[serviceId].Hosts;
        }
        
        public static string GetDatabaseCurrentHost(string serviceId = DEFAULT_SERVICE_ID)
        {
            return ServiceDatas[serviceId].Hosts[0];
        }

        #endregion
        #region ILoadJsonSerializeProvider

        public async UniTask<T> LoadJsonAsync<T>(string path)
        {
            return await LoadJsonAsync<T>( new ServerRequestParams(path, ServerPathType.Clear), null);
        }

        public async UniTask<T> LoadJsonAsync<T>(ServerRequestParams requestParams, ServerRequestControl requestControl)
        {
            var result = await LoadStringAsync(requestParams, requestControl);
            if (string.IsNullOrEmpty(result)) 
                return default(T);
            
            T o = default(T);
            
            try
            {
                o = JsonConvert.DeserializeObject<T>(result);
            }
            catch (Exception e)
            {
                return o;
            }
            return o;
        }

        #endregion
        #region ILoadProtobufSerializeProvider
        
        public async UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, string path) where T : IMessage<T>
        {
            return await LoadProtobufAsync<T>(parser, new ServerRequestParams(path, ServerPathType.Clear), null);
        }

        public async UniTask<T> LoadProtobufAsync<T>(MessageParser<T> parser, ServerRequestParams requestParams, ServerRequestControl requestControl) where T : IMessage<T>
        {
            var response = await LoadBytesAsync(requestParams, requestControl);
            if (response == null || response.Length == 0)
            {
                return default(T);
            }
            
            try
            {
                return parser.ParseFrom(response);
            }
            catch (Exception e)
            {
                return default(T);
            }
        }

        #endregion
        #region ILoadStringSerializeProvider
        
        public async UniTask<string> LoadStringAsync(string path)
        {
            return await LoadStringAsync(new ServerRequestParams(path, ServerPathType.Clear), null);
        }
        
        public async UniTask<string> LoadStringAsync(ServerRequestParams requestParams, ServerRequestControl requestControl)
        {
            return (await SendRequest(requestParams, true, requestControl)).ResultString;
        }

        #endregion
        #region ILoadBytesSerializeProvider
        
        public UniTask<byte[]> LoadBytesAsync(string path)
        {
            return LoadBytesAsync( new ServerRequestParams(path, ServerPathType.Clear), null);
        }
        
        public async UniTask<byte[]> LoadBytesAsync(ServerRequestParams requestParams, ServerRequestControl requestControl)
        {
            return (await SendRequest(requestParams, false, requestControl)).ResultBytes;
        }

        #endregion

        private async UniTask<ServerRequestResult> SendRequest(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl)
        {
            switch (requestParams.UrlType)
            {
                case ServerPathType.Clear:
                    return await SendRequestAsync(requestParams.Url, requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl);
                case ServerPathType.CurrentHost:
                    return await SendRequestForCurrentHostAsync(requestParams, isTextResponse, requestControl);
                case ServerPathType.AllHosts:
                    return await SendRequestForAllHostsAsync(requestParams, isTextResponse, requestControl);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private async UniTask<ServerRequestResult> SendRequestForCurrentHostAsync(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl)
        {
            if (!ServiceDatas.TryGetValue(requestParams.ServiceId, out var serviceData))
            {
                throw new IndexOutOfRangeException($"[{nameof(ServerProvider)}] Service {requestParams.ServiceId} hosts not found");
            }

            var host = new Uri(serviceData.Hosts[0]);
            var relativeUrl = serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty) != string.Empty
                ? Path.Combine(serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty), requestParams.Url)
                : requestParams.Url;
            var fullUrl = new Uri(host, relativeUrl);
            
            return await SendRequestAsync(fullUrl.ToString(), requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl);
        }

        private async UniTask<ServerRequestResult> SendRequestForAllHostsAsync(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl)
        {
            ServerRequestResult requestResult = new ServerRequestResult { IsSuccess = false };

            if (!ServiceDatas.TryGetValue(requestParams.ServiceId, out var serviceData))
            {
                throw new IndexOutOfRangeException($"[{nameof(ServerProvider)}] Service {requestParams.ServiceId} hosts not found");
            }

            for (int i = 0; i < serviceData.Hosts.Count; i++)
            {
                var uri = new Uri(serviceData.Hosts[i]);
                var relativeUrl = serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty) != string.Empty 
                    ? Path.Combine(serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty), requestParams.Url) 
                    : requestParams.Url;
                var fullUri = new Uri(uri, relativeUrl);
                
                requestResult = await SendRequestAsync(fullUri.ToString(), requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl);

                if (requestResult.IsSuccess)
                {
                    SetCurrentHost(serviceData.Hosts[i], requestParams.ServiceId);
                    OnSuccessHost?.Invoke(serviceData.Hosts[i]);
                    break;
                }
            }

            return requestResult;
        }

        #region Request
        private async UniTask<ServerRequestResult> SendRequestAsync(string url, int timeout, int headTimeout, bool isTextResponse, float waitStarDownload, ServerRequestControl requestControl)
        {
            var requestResult = new ServerRequestResult() { IsSuccess = false };
            DateTime lastUpdate = DateTime.MinValue;

            var hasRequestControl = requestControl != null;

            if (hasRequestControl && requestControl.IsNeedCheckHeaders)
            {
                lastUpdate = await SendHeadRequestAsync(url, headTimeout, requestControl);

                if (requestControl.ResultStatus is ResponseStatus.Error or ResponseStatus.Timeout or ResponseStatus.ClientCanceled)
                {
                    return requestResult;
                }
                
                if (lastUpdate != DateTime.MinValue && requestControl.LastModifiedSaved >= lastUpdate)
                {
                    return requestResult;
                }

                if (requestControl.ShouldCancel)
                {
                    requestControl.SetResultStatus(ResponseStatus.ClientCanceled);
                    return requestResult;
                }
            }
            
            var isPostRequest = requestControl?.IsPostRequest ?? false;
            
            using var unityWebRequest = isPostRequest 
                ? UnityWebRequest.Post(url, requestControl.GetPostForm()) 
                : UnityWebRequest.Get(url);
            
            unityWebRequest.timeout = timeout;
            
            if (Application.isPlaying)
                Performance.StartNetworkMetric(url, isPostRequest ? POST : GET);

            if(requestControl?.IsNeedHeaders ?? false)
            {
                requestControl.SetHeadersInRequest(unityWebRequest);
            }
            
            unityWebRequest.SendWebRequest();

            var progress = 0f;
            var lastProgress = 0f;
            var startDownloading = false;
            
            var endWaitStartDownloading = waitStarDownload > 0 
                ? Time.realtimeSinceStartup + waitStarDownload 
                : -1;
            
            while (!unityWebRequest.isDone)
            {
                await UniTask.NextFrame();

                progress = unityWebRequest.downloadProgress;
                
                if (progress > lastProgress)
                {
                    startDownloading = true;
                }

                if (hasRequestControl && requestControl.ShouldCancel)
                {
                    unityWebRequest.Abort();
                    if (Application.isPlaying)
                        Performance.StopNetworkMetric(url, 0, 0);
                    requestControl.SetResultStatus(ResponseStatus.ClientCanceled);
                    return requestResult;
                }

                if (!startDownloading && endWaitStartDownloading > 0 && Time.realtimeSinceStartup > endWaitStartDownloading)
                {
                    unityWebRequest.Abort();
                    if (Application.isPlaying)
                        Performance.StopNetworkMetric(url, 0, 0);
                    requestControl?.SetResultStatus(ResponseStatus.NotStarted);
                    return requestResult;
                }
                
                lastProgress = progress;
                
                if(hasRequestControl) requestControl.Progress = progress;
            }

            if (Application.isPlaying)
                Performance.StopNetworkMetric(url, (int)unityWebRequest.responseCode, (long)unityWebRequest.downloadedBytes);

            if (!unityWebRequest.isDone || unityWebRequest.result != UnityWebRequest.Result.Success || unityWebRequest.downloadedBytes == 0)
            {
                requestControl?.SetResultStatus(unityWebRequest.result != UnityWebRequest.Result.Success
                    ? ResponseStatus.Error
                    : ResponseStatus.Timeout);
                return requestResult;
            }
            requestResult.IsSuccess = true;

            if (hasRequestControl && requestControl.IsNeedCheckHeaders)
            {
                requestControl.LastModifiedSaved = lastUpdate;
            }

            if (isTextResponse)
            {
                requestResult.ResultString = unityWebRequest.downloadHandler.text;
            }
            else
            {
                requestResult.ResultBytes = unityWebRequest.downloadHandler.data;
            }
            
            requestControl?.SetResultStatus(ResponseStatus.Success);
            return requestResult;
        }
        
        private async UniTask<DateTime> SendHeadRequestAsync(string url, int timeout, ServerRequestControl requestControl)
        {
            DateTime result = DateTime.MinValue;
            timeout = timeout <= 0 ? 3 : timeout;
            
            using var unityWebRequest = UnityWebRequest.Head(url);
            unityWebRequest.timeout = timeout;
            
            if (Application.isPlaying)
                Performance.StartNetworkMetric(url, HEAD);
            
            if (requestControl != null)
            {
                unityWebRequest.SendWebRequest();
            
                while (!unityWebRequest.isDone)
                {
                    await UniTask.NextFrame();
                    
                    if (requestControl.ShouldCancel)
                    {
                        requestControl.SetResultStatus(ResponseStatus.ClientCanceled);
                        unityWebRequest.Abort();
                        if (Application.isPlaying)
                            Performance.StopNetworkMetric(url, 0, 0);
                        return result;
                    }
                }
            }
            else
            {
                await unityWebRequest.SendWebRequest();
            }

            if (Application.isPlaying)
                Performance.StopNetworkMetric(url, (int)unityWebRequest.responseCode, (long)unityWebRequest.downloadedBytes);
            
            if (!unityWebRequest.isDone || unityWebRequest.result != UnityWebRequest.Result.Success)
            {
                requestControl?.SetResultStatus(unityWebRequest.result != UnityWebRequest.Result.Success
                    ? ResponseStatus.Error
                    : ResponseStatus.Timeout);
                return result;
            }
            
            string lastUpdateString = unityWebRequest.GetResponseHeader(LAST_MODIFIED);
            if (string.IsNullOrEmpty(lastUpdateString) || !DateTime.TryParse(lastUpdateString, out var lastUpdate))
            {
                return result;
            }
            
            return lastUpdate.ToUniversalTime();
        }

        #endregion
        
        #region ObsoleteMethods

        [Obsolete("Use SendHeadRequestAsync instead")]
        private IEnumerator SendHeadRequestCoroutine(string url, int timeout, ServerRequestControl requestControl, Action<DateTime> endCallback)
        {
            var result = DateTime.MinValue;
            
            timeout = (timeout <= 0) ? 3 : timeout;
            
            using (var unityWebRequest = UnityWebRequest.Head(url))
            {
                unityWebRequest.timeout = timeout;
                
                Performance.StartNetworkMetric(url, HEAD);
                unityWebRequest.SendWebRequest();
                
                while (!unityWebRequest.isDone)
                {
                    yield return YieldWaitForSecond;

                    if (requestControl != null && requestControl.ShouldCancel)
                    {
                        requestControl.SetResultStatus(ResponseStatus.ClientCanceled);
                        unityWebRequest.Abort();
                        Performance.StopNetworkMetric(url, 0, 0);
                        endCallback?.Invoke(result);
                        yield break;
                    }
                }
                
                Performance.StopNetworkMetric(url, (int)unityWebRequest.responseCode, (long)unityWebRequest.downloadedBytes);
                
                if (!unityWebRequest.isDone || unityWebRequest.result != UnityWebRequest.Result.Success)
                {
                    requestControl?.SetResultStatus(unityWebRequest.result != UnityWebRequest.Result.Success
                        ? ResponseStatus.Error
                        : ResponseStatus.Timeout);
                    endCallback?.Invoke(result);
                    yield break;
                }

                string lastUpdateString = unityWebRequest.GetResponseHeader(LAST_MODIFIED);
                if (string.IsNullOrEmpty(lastUpdateString) || !DateTime.TryParse(lastUpdateString, out var lastUpdate))
                {
                    endCallback?.Invoke(result);
                    yield break;
                }

                var utcTime = lastUpdate.ToUniversalTime();
                endCallback?.Invoke(utcTime);
            }
        }

        [Obsolete("Use SendRequestAsync instead")]
        private IEnumerator SendRequestCoroutine(string url, int timeout, int headTimeout, bool isTextResponse, float waitStarDownload, ServerRequestControl requestControl, Action<ServerRequestResult> endCallback)
        {
            ServerRequestResult requestResult = new ServerRequestResult() { IsSuccess = false };
            var lastUpdate = DateTime.MinValue;
            
            if (requestControl != null && requestControl.IsNeedCheckHeaders)
            {
                yield return SendHeadRequestCoroutine(url, headTimeout, requestControl, (time) => lastUpdate = time);

                if (requestControl.ResultStatus is ResponseStatus.Error or ResponseStatus.Timeout or ResponseStatus.ClientCanceled)
                {
                    endCallback?.Invoke(requestResult);
                    yield break;
                }
                
                if (lastUpdate != DateTime.MinValue && requestControl.LastModifiedSaved >= lastUpdate)
                {
                    requestControl?.SetResultStatus(ResponseStatus.LastUpdateCanceled);
                    endCallback?.Invoke(requestResult);
                    yield break;
                }
            }
            
            using (var unityWebRequest = UnityWebRequest.Get(url))
            {
                unityWebRequest.timeout = timeout;
                
                Performance.StartNetworkMetric(url, GET);
                unityWebRequest.SendWebRequest();

                var progress = 0f;
                var lastProgress = 0f;
                var startDownloading = false;
                
                var endWaitStartDownloading = waitStarDownload > 0 
                    ? Time.realtimeSinceStartup + waitStarDownload 
                    : -1;
                
                while (!unityWebRequest.isDone)
                {
                    yield return YieldWaitForSecond;
                    
                    progress = unityWebRequest.downloadProgress;
                    
                    if (progress > lastProgress)
                    {
                        startDownloading = true;
                    }

                    if (requestControl != null && requestControl.ShouldCancel)
                    {
                        unityWebRequest.Abort();
                        Performance.StopNetworkMetric(url, 0, 0);
                        requestControl.SetResultStatus(ResponseStatus.ClientCanceled);
                        endCallback?.Invoke(requestResult);
                        yield break;
                    }
                    
                    if (!startDownloading && endWaitStartDownloading > 0 && Time.realtimeSinceStartup > endWaitStartDownloading)
                    {
                        unityWebRequest.Abort();
                        Performance.StopNetworkMetric(url, 0, 0);
                        requestControl?.SetResultStatus(ResponseStatus.NotStarted);
                        endCallback?.Invoke(requestResult);
                        yield break;
                    }
                    
                    lastProgress = progress;
                    if(requestControl != null) requestControl.Progress = progress;
                }
                
                Performance.StopNetworkMetric(url, (int)unityWebRequest.responseCode, (long)unityWebRequest.downloadedBytes);
                
                if (!unityWebRequest.isDone || unityWebRequest.result != UnityWebRequest.Result.Success || unityWebRequest.downloadedBytes == 0)
                {
                    requestControl?.SetResultStatus(unityWebRequest.result != UnityWebRequest.Result.Success
                        ? ResponseStatus.Error
                        : ResponseStatus.Timeout);
                    endCallback?.Invoke(requestResult);
                    yield break;
                }
                requestResult.IsSuccess = true;

                if (requestControl != null && requestControl.IsNeedCheckHeaders)
                {
                    requestControl.LastModifiedSaved = lastUpdate;
                }

                if (isTextResponse)
                {
                    requestResult.ResultString = unityWebRequest.downloadHandler.text;
                }
                else
                {
                    requestResult.ResultBytes = unityWebRequest.downloadHandler.data;
                }
            }
            
            requestControl?.SetResultStatus(ResponseStatus.Success);
            endCallback?.Invoke(requestResult);
        }
        
        [Obsolete("Use SendRequestAsync instead")]
        private void SendRequestWithoutCoroutine(string url, int timeout, bool isTextResponse, ServerRequestControl requestControl, Action<ServerRequestResult> endCallback)
        {
            ServerRequestResult requestResult = new ServerRequestResult() { IsSuccess = false };

            using (var unityWebRequest = UnityWebRequest.Get(url))
            {
                unityWebRequest.timeout = timeout;
                
                unityWebRequest.SendWebRequest();
                
                var progress = 0f;
                while (!unityWebRequest.isDone)
                {
                    Thread.Sleep(1000);
                    
                    progress = unityWebRequest.downloadProgress;

                    if (requestControl != null && requestControl.ShouldCancel)
                    {
                        unityWebRequest.Abort();
                        endCallback?.Invoke(requestResult);
                        return;
                    }
                    
                    if(requestControl != null) requestControl.Progress = progress;
                }

                if (!unityWebRequest.isDone || unityWebRequest.result != UnityWebRequest.Result.Success || unityWebRequest.downloadedBytes == 0)
                {
                    endCallback?.Invoke(requestResult);
                    return;
                }
                
                if (requestControl != null)
                {
                    string lastLoadString = unityWebRequest.GetResponseHeader(LAST_MODIFIED);
                    if (!string.IsNullOrEmpty(lastLoadString) && DateTime.TryParse(lastLoadString, out var saveTime))
                    {
                        requestControl.LastModifiedSaved = saveTime; 
                    }
                }
                
                requestResult.IsSuccess = true;
                
                if (isTextResponse)
                {
                    requestResult.ResultString = unityWebRequest.downloadHandler.text;
                }
                else
                {
                    requestResult.ResultBytes = unityWebRequest.downloadHandler.data;
                }
            }

            endCallback?.Invoke(requestResult);
        }
        
        [Obsolete("Use SendRequestForAllHostsAsync instead")]
        private IEnumerator SendRequestForAllHostsCoroutine(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl, Action<ServerRequestResult> endCallback)
        {
            ServerRequestResult requestResult = null;

            if (!ServiceDatas.TryGetValue(requestParams.ServiceId, out var serviceData))
            {
                throw new IndexOutOfRangeException($"Service {requestParams.ServiceId} hosts not found");
            }
            
            for (int i = 0; i < serviceData.Hosts.Count; i++)
            {
                var uri = new Uri(serviceData.Hosts[i]);
                var relativeUrl = serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty) != string.Empty
                    ? Path.Combine(serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty), requestParams.Url)
                    : requestParams.Url;
                var fullUri = new Uri(uri, relativeUrl);
                
                yield return CoroutineManager.StartCoroutineStatic(SendRequestCoroutine(fullUri.ToString(), requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl, (result) => requestResult = result));

                if (requestResult != null && requestResult.IsSuccess)
                {
                    SetCurrentHost(serviceData.Hosts[i], requestParams.ServiceId);
                    OnSuccessHost?.Invoke(serviceData.Hosts[i]);
                    break;
                }
            }

            endCallback?.Invoke(requestResult);
        }
        
        [Obsolete("Use SendRequestForMainHostAsync instead")]
        private IEnumerator SendRequestForMainHostCoroutine(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl, Action<ServerRequestResult> endCallback)
        {
            ServerRequestResult requestResult = null;
            
            ServiceData serviceData = ServiceDatas[requestParams.ServiceId];
            var host = new Uri(serviceData.Hosts[0]);
            var url = serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty) != string.Empty ? Path.Combine(serviceData.DbPrefix + (isTextResponse ? serviceData.DbPostfix : string.Empty), requestParams.Url) : requestParams.Url;
            var fullUrl = new Uri(host, url);
            yield return CoroutineManager.StartCoroutineStatic(SendRequestCoroutine(fullUrl.ToString(), requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl, result => requestResult = result));
            endCallback?.Invoke(requestResult);
        }
        
        [Obsolete("Use SendRequestAsync instead")]
        private void SendRequest(ServerRequestParams requestParams, bool isTextResponse, ServerRequestControl requestControl, Action<ServerRequestResult> endCallback)
        {
            switch (requestParams.UrlType)
            {
                case ServerPathType.Clear:
                    CoroutineManager.StartCoroutineStatic(SendRequestCoroutine(requestParams.Url, requestParams.Timeout, requestParams.HeadTimeout, isTextResponse, requestParams.WaitStartDownload, requestControl, endCallback));
                    break;
                case ServerPathType.CurrentHost:
                    CoroutineManager.StartCoroutineStatic(SendRequestForMainHostCoroutine(requestParams, isTextResponse, requestControl, endCallback));
                    break;
                case ServerPathType.AllHosts:
                    CoroutineManager.StartCoroutineStatic(SendRequestForAllHostsCoroutine(requestParams, isTextResponse, requestControl, endCallback));
                    break;
            }
        }
        
        [Obsolete("Use LoadBytesAsync(string path) instead")]
        public void LoadBytesAsync(string path, Action<byte[]> onLoaded)
        {
            LoadBytesAsync(new ServerRequestParams(path, ServerPathType.Clear), null, onLoaded);
        }

        [Obsolete("Use LoadBytesAsync(ServerRequestParams requestParams, ServerRequestControl requestControl) instead")]
        public void LoadBytesAsync(ServerRequestParams requestParams, ServerRequestControl requestControl, Action<byte[]> onLoaded)
        {
            SendRequest(requestParams, false, requestControl, result => onLoaded?.Invoke(result.ResultBytes));
        }
        
        [Obsolete("Use LoadStringAsync(string path) instead")]
        public void LoadStringAsync(string path, Action<string> onLoaded)
        {
            LoadStringAsync(new ServerRequestParams(path, ServerPathType.Clear), null, onLoaded);
        }
        
        [Obsolete("Use LoadBytesAsync(string path) instead")]
        public void LoadStringAsync(ServerRequestParams requestParams, ServerRequestControl requestControl, Action<string> onLoaded)
        {
            SendRequest(requestParams, true, requestControl, result => onLoaded?.Invoke(result.ResultString));
        }
        
        [Obsolete("Use LoadProtobufAsync<T>(MessageParser<T> parser, string path) instead")]
        public void LoadProtobufAsync<T>(MessageParser<T> parser, string path, Action<T> onLoaded) where T : IMessage<T>
        {
            LoadProtobufAsync(parser, new ServerRequestParams(path, ServerPathType.Clear), null, onLoaded);        
        }

        [Obsolete("Use LoadProtobufAsync<T>(MessageParser<T> parser, string path) instead")]
        public void LoadProtobufAsync<T>(MessageParser<T> parser, ServerRequestParams requestParams, ServerRequestControl requestControl, Action<T> onLoaded) where T : IMessage<T>
        {
            LoadBytesAsync(requestParams, requestControl, b =>
            {
                if (b == null || b.Length == 0)
                {
                    onLoaded?.Invoke(default(T));
                    return;
                }
                
                try
                {
                    onLoaded?.Invoke(parser.ParseFrom(b));
                }
                catch (Exception e)
                {
                    onLoaded?.Invoke(default(T));
                }
            });
        }
        
        [Obsolete("Use LoadJsonAsync<T>(string path) instead")]
        public void LoadJsonAsync<T>(string path, Action<T> onLoaded)
        {
            LoadJsonAsync(new ServerRequestParams(path, ServerPathType.Clear), null, onLoaded);
        }

        [Obsolete("Use LoadJsonAsync<T>(ServerRequestParams requestParams, ServerRequestControl requestControl) instead")]
        public void LoadJsonAsync<T>(ServerRequestParams requestParams, ServerRequestControl requestControl, Action<T> onLoaded)
        {
            LoadStringAsync(requestParams, requestControl, s => onLoaded?.Invoke(JsonConvert.DeserializeObject<T>(s)));
        }
        #endregion
    }
}
