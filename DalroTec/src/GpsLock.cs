/*
 * Immutable outcome of a GPS fix attempt: result, position, HDOP, satellite count and two fix
 * timings, all set once by the constructor.
 */
using System;

namespace DalroTec
{
	public class GpsLock
	{
		/// <summary>
		/// Only AnyFix and SolidFix count as a successful lock; every other result does not.
		/// </summary>
		public bool LockSuccessful => Result == GpsResult.AnyFix ||
		                              Result == GpsResult.SolidFix;

		public GpsResult Result { get; }
		public Double Latitude { get; }
		public Double Longitude { get; }
		public UInt32 Hdop { get; }
		public UInt32 SatCount { get; }
		public TimeSpan TimeToFirstFix { get; }
		public TimeSpan TimeToGoodFix { get; }

		public GpsLock(GpsResult result, double latitude, double longitude, uint hdop, uint satCount, TimeSpan timeToFirstFix, TimeSpan timeToGoodFix)
		{
			Result = result;
			Latitude = latitude;
			Longitude = longitude;
			Hdop = hdop;
			SatCount = satCount;
			TimeToFirstFix = timeToFirstFix;
			TimeToGoodFix = timeToGoodFix;
		}
	}
}
