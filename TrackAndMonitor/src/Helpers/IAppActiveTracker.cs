using System;

namespace TrackAndMonitor.Helpers
{
    /// <summary>
    /// Platform source of the app's foreground and background changes (see AppActiveTracker.Init).
    /// </summary>
    public interface IAppActiveTracker
    {
        event Action AppBecameActive;
        event Action AppBecameInActive;
    }
}
