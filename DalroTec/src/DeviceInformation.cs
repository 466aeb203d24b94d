namespace DalroTec
{
	/// <summary>
	/// Software and firmware versions are filled only through the full constructor.
	/// </summary>
	public class DeviceInformation
	{
		public string ManufacturerName { get; set; }
		public string ModelNumber { get; set; }
		public string FirmwareVersion { get; set; }
		public string SoftwareRersion { get; set; }
		public string HardwareVersion { get; set; }
		public string SerialNumber { get; set; }

		/// <summary>
		/// Inits the class with hardware version, serial number and an optional model number
		/// </summary>
		/// <param name="hardwareVersion">Hardware version.</param>
		/// <param name="serialNumber">Serial number.</param>
		/// <param name="modelNumber">Model number.</param>
		public DeviceInformation(string hardwareVersion, string serialNumber, string modelNumber = null)
		{
			HardwareVersion = hardwareVersion;
			SerialNumber = serialNumber;
			ModelNumber = modelNumber;
		}

		/// <summary>
		/// This constructor chains to the first, which sets ModelNumber to null, and then assigns
		/// ModelNumber again.
		/// </summary>
		public DeviceInformation(string hardwareVersion, string serialNumber, string manufacturerName, string modelNumber, string firmwareVersion, string softwareRersion) : this(hardwareVersion, serialNumber)
		{
			ManufacturerName = manufacturerName;
			ModelNumber = modelNumber;
			FirmwareVersion = firmwareVersion;
			SoftwareRersion = softwareRersion;
		}
	}
}
