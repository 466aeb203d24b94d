/*
 * A WiFiGateway entry that also carries a password string.
 */
namespace DalroTec
{
	public class HomeWiFi : WiFiGateway
	{
		public string Password { get; set; }

	}
}
