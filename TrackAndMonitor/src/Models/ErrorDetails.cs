/*
 * Holds an error's title, message and button title, with one bool callback for completion and one
 * for going back.
 */
using System;

namespace TrackAndMonitor.Models
{
    public class ErrorDetails
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string ButtonTitle { get; set; }

        public Action<bool> OnCompleted { get; set; }

        public Action<bool> OnBack { get; set; }

    }
}
