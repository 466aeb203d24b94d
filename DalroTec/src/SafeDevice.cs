/*
 * Pairs a MAC address string with a name.
 */
namespace DalroTec
{
	public class SafeDevice
	{
		public string MAC { get; set; }
		public string Name { get; set; }
	}
}
