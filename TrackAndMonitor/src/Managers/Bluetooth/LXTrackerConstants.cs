/*
 * Stores the UUID list reference passed to the constructor and returns it in place of the default
 * ELTERA_LOT_UUID.
 */
using System.Collections.Generic;
using DalroTec;

namespace TrackAndMonitor.Managers.Bluetooth
{
    public class LXTrackerConstants : LXTrackerDefaultConstants
    {

        private IList<string> ELTERA_LOT_UUID_LIST;

        public LXTrackerConstants(IList<string> uuidList)
        {
            ELTERA_LOT_UUID_LIST = uuidList;
        }

        public override IList<string> ELTERA_LOT_UUID => ELTERA_LOT_UUID_LIST;      
    }
}
