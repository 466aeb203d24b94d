/*
 * Holds the title, message and button texts for an alert, plus a callback that takes a bool.
 */
using System;
namespace TrackAndMonitor.Models
{
    public class DisplayAlertMessage
    {
        public string Title { get; set; }
        public string Message { get; set; }

        public string Cancel { get; set; }
        public string Accept { get; set; }

        public Action<bool> OnCompleted { get; set; }
    }
}
