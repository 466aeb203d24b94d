using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using TrackAndMonitor.Services;
using static TrackAndMonitor.Helpers.Constants;

// In the root namespace: TelemetryManager and the Droid project's BackgroundTrackingUtil name RestService without
// importing TrackAndMonitor.Services.
namespace TrackAndMonitor
{
    /// <summary>
    /// The backend of the environment chosen on SelectEnvironmentPage. The Event Hub token is kept
    /// as JSON in PersistentSettings.EventHubSharedToken, so it is reused across starts until it expires.
    /// </summary>
    public class RestService : BaseRestService, IRestService
    {
        private static RestService _instance;
        public static RestService Instance
        {
            get
            {
                return _instance ?? (_instance = new RestService());
            }
        }

        private static readonly Dictionary<string, string> EnvironmentUrls = new Dictionary<string, string>
        {
            { nameof(TelemetryEnvironment.CI3), "https://ci3.api.trackandmonitor.example/" },
            { nameof(TelemetryEnvironment.CI4), "https://ci4.api.trackandmonitor.example/" },
            { nameof(TelemetryEnvironment.CSIT), "https://csit.api.trackandmonitor.example/" },
            { nameof(TelemetryEnvironment.PROD), "https://api.trackandmonitor.example/" }
        };

        /// <summary>
        /// CUSTOM_URL is stored as the front environment (the telemetry one is then CSIT), so it is
        /// checked first; otherwise the telemetry environment names the address, and NONE has none.
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                if (PersistentSettings.FrontEnviromentSetting == FrontEnvironment.CUSTOM_URL.ToString())
                {
                    return PersistentSettings.CustomEnvironmentUrl;
                }
                EnvironmentUrls.TryGetValue(PersistentSettings.TelemetryEnviromentSetting ?? string.Empty, out var url);
                return url;
            }
        }

        /// <summary>
        /// The body of a successful GET of path at the backend; empty when the call fails or no
        /// environment is chosen yet.
        /// </summary>
        private async Task<string> GetBody(string path, Dictionary<string, string> nvc)
        {
            var baseUrl = BaseUrl;
            if (baseUrl == null)
            {
                return string.Empty;
            }
            var response = await Get($"{baseUrl.TrimEnd('/')}/{path}", nvc);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : string.Empty;
        }

        private static EventHubToken StoredToken()
        {
            return JsonConvert.DeserializeObject<EventHubToken>(PersistentSettings.EventHubSharedToken ?? string.Empty);
        }

        /// <summary>
        /// Expired when no token is stored or its ExpiryTimestamp (Unix seconds) is not after now.
        /// </summary>
        public bool IsEventHubTokenExpired()
        {
            var token = StoredToken();
            return token == null || token.ExpiryTimestamp <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public async Task<EventHubToken> GetEventHubToken(string deviceImei)
        {
            var token = JsonConvert.DeserializeObject<EventHubToken>((await GetEventHubAuthToken(deviceImei)).Data);
            if (token != null)
            {
                PersistentSettings.EventHubSharedToken = JsonConvert.SerializeObject(token);
            }
            return token;
        }

        public async Task<ServiceResponse<string>> GetEventHubAuthToken(string deviceImei)
        {
            return new ServiceResponse<string> { Data = await GetBody("api/eventhub/token", new Dictionary<string, string> { { "deviceId", deviceImei } }) };
        }

        /// <summary>
        /// Posts the batch to the token's Event Hub URL with the token as authorization, fetching a
        /// new token for deviceId first once the stored one has expired.
        /// </summary>
        public async Task<HttpResponseMessage> PostTelemetryToAzureEventHub(string deviceId, EventHubTelemetry eTelemetry)
        {
            if (IsEventHubTokenExpired())
            {
                await GetEventHubToken(deviceId);
            }
            var token = StoredToken();
            if (token == null)
            {
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }

            var request = new HttpRequestMessage(HttpMethod.Post, token.EventHubUrl)
            {
                Content = new StringContent(JsonConvert.SerializeObject(eTelemetry), Encoding.UTF8, "application/json")
            };
            request.Headers.TryAddWithoutValidation("Authorization", token.AuthorizationToken);
            var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            try
            {
                return await client.SendAsync(request);
            }
            catch (Exception exception)
            {
                exception.Track("HTTP METHOD : POST; HTTP URI : " + token.EventHubUrl + "; RESPONSE EXCEPTION : " + exception.Message);
                return new HttpResponseMessage(HttpStatusCode.InternalServerError) { ReasonPhrase = "HttpInternalServerError" };
            }
            finally
            {
                client.Dispose();
            }
        }

        public async Task<AppVersionInfo> GetAppVersionInfo()
        {
            return JsonConvert.DeserializeObject<AppVersionInfo>(await GetBody("api/appversion", null));
        }

        /// <summary>
        /// Null when the backend has no value for the key.
        /// </summary>
        public async Task<string> GetCMSValue(string cmsKey)
        {
            return JsonConvert.DeserializeObject<CmsData>(await GetBody("api/cms", new Dictionary<string, string> { { "key", cmsKey } }))?.Value;
        }
    }
}
