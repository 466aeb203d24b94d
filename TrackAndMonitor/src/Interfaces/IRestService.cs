/*
 * Declares server calls: getting an event hub token for a device IMEI and checking whether it has
 * expired, posting telemetry to an Azure Event Hub, and fetching app version info and CMS values.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TrackAndMonitor.Models;
using TrackAndMonitor.Services;

namespace TrackAndMonitor.Interfaces
{
    public interface IRestService
    {
        bool IsEventHubTokenExpired();

        Task<EventHubToken> GetEventHubToken(string deviceImei);

        Task<ServiceResponse<string>> GetEventHubAuthToken(string deviceImei);

        Task<HttpResponseMessage> PostTelemetryToAzureEventHub(string deviceId, EventHubTelemetry eTelemetry);

        Task<AppVersionInfo> GetAppVersionInfo();

        Task<string> GetCMSValue(string cmsKey);
    }
}
