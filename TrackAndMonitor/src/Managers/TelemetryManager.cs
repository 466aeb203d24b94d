/*
 * Caches telemetry locally as encrypted JSON and uploads it in batches to an Azure Event Hub
 * through the shared rest service. Inserts encrypt the payload and the address and save them
 * through AppContext.DBManager. Uploads read the newest rows back, decrypt and post them, and
 * delete the batch on a success status. The constructor must run first, since both paths depend on
 * the database and encryption managers it sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TrackAndMonitor.Models;
using TrackAndMonitor.Models.DB;
using TrackAndMonitor.Helpers;
using TrackAndMonitor.Interfaces;

using SQLite;

namespace TrackAndMonitor.Managers
{
    public class TelemetryManager : ITelemetryManager
    {
        IOSHelperService _osHelperService;
        IDataEncryptionManager dataEncryptionManager;

        #region Cache (Local)

        /// <summary>
        /// The DBManager lives on AppContext, so all instances share one database, opened by
        /// whichever construction finds it null.
        /// </summary>
        public TelemetryManager(IOSHelperService oSHelperService)
        {
            _osHelperService = oSHelperService;
            if (AppContext.DBManager == null)
            {
                AppContext.DBManager = new DBManager(oSHelperService.GetLocalFilePath("ELOTSQLite.db3"));
            }

            if (dataEncryptionManager == null)
            {
                dataEncryptionManager = new DataEncryptionManager(AppContext.SecureStorage);
            }
        }

        public async Task SendTelemetryData(string deviceId)
        {
            //Startup validations
            int count = await AppContext.DBManager.GetTelemetryCount();
            // Over the retention limit, old rows are trimmed and sending goes on; otherwise an
            // empty table or empty device id ends the call.
            if (count > AppContext.ELotPreferences.MaxTelemetryRecordsRetained)
            {
                await AppContext.DBManager.PurgeOldTelemetryItemsByCount(AppContext.ELotPreferences.MaxTelemetryRecordsRetained);
            }
            else if (count == 0 || deviceId.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                count = await AppContext.DBManager.GetTelemetryCount();
                if (count == 0)
                {
                    return;
                }

                int totalTries = 1;

                // One try per 50 rows plus one: 120 rows gives 120 / 50 + 1 = 3 tries; 50 or fewer
                // gives one.
                if (count > 50)
                {
                    totalTries = (count / 50) + 1;
                }

                for (int x = 1; x <= totalTries; x++)
                {
                    // Each try reads the 50 newest rows again, which advances because a successful
                    // try deletes its batch.
                    List<TelemetryItem> telemetryItems = await AppContext.DBManager.GetLatestTelemetryItemsByCount(50);
                    List<TelemetryItem> filteredTelemetryItems = AppContext.DBManager.GetLatestFilteredTelemetryItemsByCount(telemetryItems);

                    List<Telemetry> telemetryData = new List<Telemetry>();
                    if (filteredTelemetryItems.Any())
                    {
                        foreach (TelemetryItem item in filteredTelemetryItems)
                        {
                            try
                            {
                                Telemetry telemetryItem = Newtonsoft.Json.JsonConvert.DeserializeObject<Telemetry>(dataEncryptionManager.DecryptAes(item.Data));
                                telemetryData.Add(telemetryItem);
                            }
                            catch (Exception ex)
                            {
                                // A row that fails to decrypt or deserialize is deleted alone and
                                // left out, so it cannot stall later batches.
                                await AppContext.DBManager.DeleteItemAsync(item);
                                ex.Track();
                            }
                        }
                        EventHubTelemetry telemetry = new EventHubTelemetry
                        {
                            CorrelationId = Guid.NewGuid().ToString(),
                            Version = "1",
                            Telemetry = telemetryData.ToArray()
                        };

                        telemetryData.Clear();
                        if(AppContext.DataRestService == null)
                        {
                            AppContext.DataRestService = RestService.Instance;
                        }
                        var result = await AppContext.DataRestService.PostTelemetryToAzureEventHub(deviceId, telemetry);

                        // Only 200, 201 and 202 count as success; any other status stops all tries
                        // and keeps the batch for a later call.
                        if (result.StatusCode != System.Net.HttpStatusCode.Created &&
                            result.StatusCode != System.Net.HttpStatusCode.Accepted &&
                            result.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            break;
                        }

                        // The whole fetched batch is deleted, including rows dropped by the
                        // address and minute filter, so those are never sent.
                        await AppContext.DBManager.DeleteItemsAsync(telemetryItems);
                        filteredTelemetryItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Track();
            }
        }

        public async Task InsertLocal(Telemetry item, string address, DateTime utcTimeStamp)
        {
            try
            {
                // Double.Epsilon is the smallest positive double, so only points with both
                // coordinates exactly zero are skipped.
                Double gpsAccuracy = Double.Epsilon;
                //We ignore the 0,0 coordinates.
                if ((Math.Abs(item.Latitude) <= gpsAccuracy) && (Math.Abs(item.Longitude) <= gpsAccuracy))
                {
                    return;
                }

                // AddressHash is matched by equality in DBManager's count and grouping, so an
                // address must encrypt to the same string each time; the payload below does not
                // use fixedIv.
                string encryptedAddress = dataEncryptionManager.EncryptAes(address, fixedIv: true);
                string serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(item);
                // Encrypt before saving to DB
                serializedData = dataEncryptionManager.EncryptAes(serializedData);
                // MinuteSet buckets minutes by the buffer length in whole minutes: a 300-second
                // buffer gives divisor 5, so minute 37 maps to 7. A divisor of zero or one that
                // fails to parse throws, and the catch drops the item.
                TelemetryItem telemetryItem = new TelemetryItem
                {
                    Data = serializedData,
                    AddressHash = encryptedAddress,
                    UtcTimeStamp = utcTimeStamp,
                    MinuteSet = utcTimeStamp.Minute / int.Parse((AppContext.ELotPreferences.BLEScanBufferTimeInSeconds / 60).ToString())
                };

                await AppContext.DBManager.SaveItemAsync(telemetryItem);
            }
            catch (Exception ex)
            {
                ex.Track("#### TelemetryManager : InsertLocal Exception ########");
            }
        }

        public async Task InsertLocalMobileTelemetry(string mobileId, double latitude, double longitude, double accuracy, int batteryLevel, DateTime timeStamp)
        {
            DateTime utcTime = DateTime.UtcNow;
            bool bMobileTelemetry = false;
            // In native foreground mode at most one record per 60 seconds is kept, with the next
            // allowed time persisted to settings; other modes record every call.
            if (AppContext.IsNativeFG)
            {
                if (DateTime.Compare(AppContext.ELotPreferences.NextMobileTelemetryRecordTime, utcTime) < 0)
                {
                    AppContext.ELotPreferences.NextMobileTelemetryRecordTime = utcTime.AddSeconds(60);
                    AppContext.ELotPreferences.SaveToTelemetrySettings();
                    bMobileTelemetry = true;
                }
            }
            else
            {
                bMobileTelemetry = true;
            }

            if (bMobileTelemetry)
            {
                //Cache (Local)
                Telemetry item = new Telemetry
                {
                    MobileID = mobileId,
                    Latitude = latitude,
                    Longitude = longitude,
                    SignalDateTime = timeStamp,
                    Accuracy = accuracy,
                    BatteryLevel = batteryLevel,
                    RSSI = -100
                };
                // The mobile id serves as the address, RSSI is fixed at -100, and timeStamp rather
                // than the current time becomes the row's UtcTimeStamp.
                await InsertLocal(item, mobileId, timeStamp);
            }
        }

        #endregion
    }
}
