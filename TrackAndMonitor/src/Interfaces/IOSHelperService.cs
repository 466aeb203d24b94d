/*
 * Declares platform helpers: OS and app versions, device IMEI, contact picking, local file paths,
 * package signature, safe-area insets, battery exclusion and Bluetooth and location state. It also
 * starts the location service and restarts Bluetooth LE scanning.
 */
using System.Threading.Tasks;
using TrackAndMonitor.Models;
using Xamarin.Forms;

namespace TrackAndMonitor.Interfaces
{
    public interface IOSHelperService
    {

        string GetOSSDKVersion();

        Task<string> GetDeviceIMEIAsync();

        Task<ContactModel> OpenContacts();

        string GetLocalFilePath(string filename);

        void StartLocationService();

        bool IsBluetoothOn();

        bool IsLocationServicesOn();

        void ShowBatteryExclusion();

        string GetCurrentAppVersion();

        string GetPackageSignature();

        void GetSafeAreaInsets();

        void ReStartBluetoothLEScanning();
    }
}
