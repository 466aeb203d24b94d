/*
 * Pairs an LED colour and pattern as plain, unchecked integers.
 */
namespace DalroTec
{
	public class LedSetting
	{
		public int Colour { get; set; }

		public int Pattern { get; set; }
	}
}
