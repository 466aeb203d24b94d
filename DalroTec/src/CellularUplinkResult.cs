/*
 * Records a cellular uplink outcome as none, success or failure, numbered zero to two.
 */
namespace DalroTec
{
	#region CellularUplinkResult enum

	public enum CellularUplinkResult
	{
		None = 0,
		Success = 1,
		Failure = 2
	}

	#endregion
}
