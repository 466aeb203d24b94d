/*
 * Holds the Android scan mode and connection priority for a connection; both start as Balanced,
 * and ToString prints them in one bracketed line for logs.
 */
namespace DalroTec
{
	/// <summary>
	/// Android specific settings for the connection.
	/// </summary>
	public class AndroidConnectionSettings
	{
		public AndroidConnectionSettings()
		{
			ScanMode = AndroidScanMode.Balanced;
			ConnectionPriority = AndroidConnectionPriority.Balanced;
		}

		public AndroidScanMode ScanMode { get; set; }
		public AndroidConnectionPriority ConnectionPriority { get; set; }

		public override string ToString()
		{
			return string.Format("[AndroidConnectionSettings: ScanMode={0}, ConnectionPriority={1}]", ScanMode, ConnectionPriority);
		}
	}
}
