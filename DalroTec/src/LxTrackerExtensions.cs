namespace DalroTec
{
    /// <summary>
    /// Only the three tracker types listed below count as LX devices; everything else, including a
    /// null tracker, does not.
    /// </summary>
    public static class LxTrackerExtensions
    {
        /// <summary>
        /// method to find out whether the given instance is an ILXTracker or not.
        /// </summary>
        public static bool IsLxDevice(this ILXTracker tracker)
        {
            // first of all we take the copy of the current variable
            var type = tracker?.TrackerType ?? TrackerType.Unknown;

            switch (type)
            {
                case TrackerType.LxCatm1Tracker:
                case TrackerType.LotNortenorCatM1ATT:
                case TrackerType.LotNortenorCatM1Verizon:
                    return true;
            }

            return false;
        }
    }

}
