/*
 * Wraps a battery percentage, kept as the text it was given.
 */
namespace DalroTec
{
	public class BatteryInformation
	{

		public string Percentage { get; set; }

		public BatteryInformation(string batteryPercentage)
		{
			Percentage = batteryPercentage;
		}
	}
}
