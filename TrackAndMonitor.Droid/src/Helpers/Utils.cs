namespace TrackAndMonitor.Droid.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// The distance in metres between two coordinates given in degrees.
        /// </summary>
        public static double GetDistanceFromCoordinates(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            var results = new float[1];
            Android.Locations.Location.DistanceBetween(latitude1, longitude1, latitude2, longitude2, results);
            return results[0];
        }
    }
}
