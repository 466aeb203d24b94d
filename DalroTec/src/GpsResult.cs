/*
 * Grades a GPS attempt from no scan, through no fix, up to a solid fix.
 */
namespace DalroTec
{
	#region GpsResult enum

	public enum GpsResult
	{
		NoScan = 0,
		NoFix = 1,
		AnyFix = 2,
		SolidFix = 3,
	}

	#endregion
}
