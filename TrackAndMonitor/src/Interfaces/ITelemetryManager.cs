/*
 * Declares local saving of tracker telemetry and of phone location with battery level, each with a
 * timestamp, and sending telemetry data for a device id.
 */
using System;
using System.Threading.Tasks;
using TrackAndMonitor.Models;

namespace TrackAndMonitor.Interfaces
{
    public interface ITelemetryManager
    {
        Task InsertLocal(Telemetry item, string address, DateTime timeStamp);

        Task SendTelemetryData(string deviceId);

        Task InsertLocalMobileTelemetry(
            string mobileId,
            double latitude,
            double longitude,
            double accuracy,
            int batteryLevel,
            DateTime timeStamp);
    }
}
