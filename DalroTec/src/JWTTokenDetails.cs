/*
 * Holds a token string and a separately set integer length.
 */
namespace DalroTec
{
	public class JWTTokenDetails
	{
		public string Token { get; set; }
		public int Length { get; set; }
	}
}
