/*
 * Describes charging as not charging, charging or complete, numbered zero to two.
 */
namespace DalroTec
{
	#region ChargeState enum

	public enum ChargeState
	{
		NotCharging = 0,
		Charging = 1,
		ChargeComplete = 2
	}

	#endregion
}
