/*
 * Finds the device's country code once and caches it in _countryCode. A request fetches JSON from
 * an IP lookup service and reads location.country.code. If that yields nothing,
 * LocaleTool.GetRegion is used instead, so the value is not null once a request finishes.
 * _ipRequestProcess marks a running request so that later callers wait for it instead of sending
 * another.
 */
using Cysharp.Threading.Tasks;
using NorroVel.DataManager;
using NorroVel.DataManager.Provider;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace NorroVel.Tools
{
    public static class GeoTool
    {
        private static string _countryCode;
        private static bool _ipRequestProcess = false;

        private const string _ipServiceUrl = "https://api.ipregistry.co/?key=tryout&pretty=true";


        /// <summary>
        /// Get current country code. Returns an empty string if process of its request isn't finished  (dependent on network quality).
        /// </summary>
        /// <returns></returns>
        public static string GetCountryCode()
        {
            // The synchronous getter never waits: it starts a background request and returns an
            // empty string until a value is cached.
            if (!string.IsNullOrEmpty(_countryCode))
            {
                return _countryCode;
            }
            
            RequestCountryCode().Forget();
            
            return "";
        }

        /// <summary>
        /// Get current country code asynchronously. It awaits the end of its request process, if it isn't finished.
        /// </summary>
        /// <returns></returns>
        public static async UniTask<string> GetCountryCodeAsync()
        {
            // A cached value makes RequestCountryCode return at once, so this call is cheap after
            // the first success.
            if (!_ipRequestProcess)
            {
                RequestCountryCode().Forget();
            }

            // Waits for any non-null value, including the region fallback.
            await TaskHelper.WaitUntil(() => _countryCode != null);
            
            return _countryCode;
        }

        private static async UniTask<string> RequestCountryCode()
        {
            if (!string.IsNullOrEmpty(_countryCode))
            {
                return _countryCode;
            }
            
            // A cached empty string, which the fallback could produce, is returned as it is
            // instead of requesting again.
            if (_countryCode != null)
            {
                return _countryCode;
            }
            
            // A second caller waits for the running request and returns whatever that request
            // cached.
            if (_ipRequestProcess)
            {
                await UniTask.WaitUntil(() => !_ipRequestProcess, PlayerLoopTiming.Update, CancellationToken.None);
                
                return _countryCode;
            }

            // The request waits until the data manager's server object exists.
            await UniTask.WaitUntil(() => DM.Server != null, PlayerLoopTiming.Update, CancellationToken.None);

            _ipRequestProcess = true;

            string text = await DM.Server.LoadStringAsync(new ServerRequestParams(_ipServiceUrl, ServerPathType.Clear).SetTimeout(4), null);
            
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    if (JsonConvert.DeserializeObject(text) is JObject jObject)
                    {
                        // Each step is null-conditional, so a body without location.country.code
                        // leaves _countryCode null.
                        _countryCode = jObject["location"]?["country"]?["code"]?.ToString();
                    }
                }
            }
            catch (JsonException)
            {
                // An unreadable body leaves the code unset, so the region fallback below is used.
            }
            finally
            {
                // Cleared in finally so that waiting callers are released even when parsing fails.
                _ipRequestProcess = false;
            }
            
            if(!string.IsNullOrEmpty(_countryCode))
            {
                return _countryCode;
            }
            
            // The fallback also fills the cache, so later calls skip the network.
            _countryCode = LocaleTool.GetRegion();
            
            return _countryCode;
        }
    }
}
