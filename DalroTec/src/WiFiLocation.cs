/*
 * Empty class with only a parameterless constructor and no members.
 */
namespace DalroTec
{
	public class WiFiLocation
	{
		public WiFiLocation()
		{
		}
	}
}
