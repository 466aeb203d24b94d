// SDK example: the phone hears the adverts given as input while CrossJallarel.Current scans;
// then the app connects to the first tracker found, authenticates, reads its information and
// enterprise stats, and updates its firmware.
// Input (see input.txt): a file named as the argument, or standard input.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AndroidStub;
using DalroTec;
using Jallarel;
using SdkExample;

// Splitting stdin on '\n' can leave a trailing '\r' on each line; the Trim below removes it.
var input = args.Length > 0 ? File.ReadAllLines(args[0]) : Console.In.ReadToEnd().Split('\n');
var sdk = CrossJallarel.Current;
// Each found or updated callback releases one count, which an advert line waits for.
var heard = new SemaphoreSlim(0);
string Describe(ILXTracker t) => $"{t.Mac} {t.Name} rssi {t.Rssi} battery {t.BatteryLevel}% presses {t.ButtonPresses} errors {t.ErrorFlags}";
sdk.FindTracker += t => { Console.WriteLine($"found {Describe(t)}"); heard.Release(); };
sdk.UpdatedTracker += t => { Console.WriteLine($"updated {Describe(t)}"); heard.Release(); };
sdk.ButtonPressedFromTracker += t => Console.WriteLine($"button pressed on {t.Mac}");

// The keys line is kept whole because the tracker and dfu lines read the project, device and OTA
// keys from it, so it has to come before them.
string[] keys = null;
SimulatedTracker tracker = null;
byte[] firmware = null;
// Blank lines and lines starting with # are skipped.
foreach (var line in input.Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#'))
{
    var f = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (f[0])
    {
        case "keys":
            keys = f;
            sdk.ConstantsConfig = new ExampleConstants(f[1], f[2], f[3]);
            // Scanning starts as soon as the keys are set, so adverts on later lines are heard.
            sdk.StartScan();
            break;
        case "tracker":
            tracker = new SimulatedTracker(f[1], f[2], sdk.ConstantsConfig, keys[1], keys[2]);
            break;
        case "reply":
            // A value in quotes is stored as its UTF-8 text, anything else as hex: "1.2" gives
            // three bytes and 0A0B gives two. Because the line is split on spaces, a quoted value
            // cannot contain a space.
            tracker.Device.SetValue(f[1], f[2][0] == '"' ? Encoding.UTF8.GetBytes(f[2].Trim('"')) : Convert.FromHexString(f[2]));
            break;
        case "status":
            tracker.Status[Enum.Parse<StatusType>(f[1])] = Convert.FromHexString(f[2]);
            break;
        case "dfu":
            // Created only for its effect: it adds the DFU characteristics to the tracker's device
            // and chains its write handler after the tracker's. Passing the OTA key selects the
            // Realtek service.
            new SimulatedDfu(tracker.Device, sdk.ConstantsConfig, int.Parse(f[1]), keys[3]);
            break;
        case "firmware":
            // The rest of the line, joined with single spaces, becomes the image.
            firmware = SimulatedDfu.FirmwareFile(int.Parse(f[1]), Encoding.UTF8.GetBytes(string.Join(' ', f.Skip(2))));
            break;
        case "advert":
            Phone.Advertise(f[1], int.Parse(f[2]), Convert.FromHexString(f[3]), f.Skip(4).ToArray());
            // Waits up to two seconds for a found or updated callback and moves on if none
            // arrives.
            heard.Wait(TimeSpan.FromSeconds(2));
            break;
    }
}

// First throws when no tracker was found.
var found = sdk.TrackersFound.First();
var info = sdk.BluetoothTrackerInfoService;
Console.WriteLine($"connected to {found.Mac}: {await sdk.ConnectToTracker(found)}");
Console.WriteLine($"authenticated: {await info.AuthenticateTracker(found)}");
var device = await info.GetDeviceInformation(found);
Console.WriteLine($"device: serial {device.SerialNumber}, hardware {device.HardwareVersion}, firmware {await info.GetFirmwareRevision(found)}");
Console.WriteLine($"battery: {(await info.GetBatteryInformation(found)).Percentage}%");
var stats = await sdk.EnterpriseTrackerInfoService.ReadAllStats(found);
Console.WriteLine($"enterprise: run time {stats.RunTime}, resets {stats.Count}, connections {stats.LifetimeBleConnectionCount}, OTA updates {stats.LifetimeBleOtaCount}");
var ota = sdk.OTAService;
ota.OnOTAUpdate = (t, step, message) => Console.WriteLine($"ota {step}: {message}");
ota.OnOTAFail = (t, step, message) => Console.WriteLine($"ota failed at {step}: {message}");
ota.OnSendingImageProgress = (sent, total) => Console.WriteLine($"ota sent {sent} of {total} bytes");
// The stream holds the whole file from the firmware line, header included; without a firmware line
// it is built on null.
Console.WriteLine($"ota done: {await ota.StartOTA(found, new MemoryStream(firmware))}");
Console.WriteLine($"disconnected: {await sdk.DisconnectFromTracker(found)}");
sdk.StopScan(true);
