/*
 * Pairs an ILXTracker with the time it was last observed.
 */
using DalroTec;
using System;

namespace TrackAndMonitor.Models
{
    public class LotTracker
    {
        public ILXTracker Tracker { get; set; }
        public DateTime LastObserved { get; set; }
    }
}
