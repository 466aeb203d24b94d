/*
 * Runs an over-the-air firmware update on one tracker from a Stream and reports through three
 * callbacks. The callbacks have only setters, so the service keeps them and callers cannot read
 * them back.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace DalroTec
{
    public interface ILXTrackerOTAService :IDisposable
    {
        Task<bool> StartOTA(ILXTracker tracker, Stream fileStream);

        /// <summary>
        /// The LXTrackerOTASteps argument names the step being reported, with a string alongside
        /// it.
        /// </summary>
        Action<ILXTracker, LXTrackerOTASteps,string> OnOTAUpdate { set; }

        Action<ILXTracker, LXTrackerOTASteps,string> OnOTAFail { set; }

        Action<int, int> OnSendingImageProgress { set; }

        bool ResetSystem(ILXTracker tracker);

        /// <summary>
        /// Compares two version strings, with the current version first and the new one second.
        /// </summary>
        bool IsNewerVersion(string currentVersion,string newVersion);
    }
}
