/*
 * Empty base class; LxBleAdvert, and through it each advert type, derives from it.
 */
namespace DalroTec.BarrisCentral.BleTypes
{
	public class GapType
	{
	}
}
