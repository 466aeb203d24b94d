/*
 * Adds a BLE address and firmware version to DeviceInformation, passing hardware version and
 * serial number on and null as the base's third argument.
 */
namespace DalroTec
{
	public class EnterpriseDeviceInformation : DeviceInformation
	{
		public string BleAddress { get; set; }

		public string FirmwareVersion { get; set; }

		public EnterpriseDeviceInformation(string hardwareVersion, string firmwareVersion,
			string bleAddress, string serialNumber) : base (hardwareVersion, serialNumber, null)
		{
			BleAddress = bleAddress;
			FirmwareVersion = firmwareVersion;
		}
	}
}
