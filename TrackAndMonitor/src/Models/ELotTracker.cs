/*
 * Holds one timestamp, LastObserved.
 */
using System;

namespace TrackAndMonitor.Models
{
    public class ELotTracker
    {
        public DateTime LastObserved { get; set; }
    }
}
