/*
 * Holds one process-wide ILXTrackerBasicService. Current builds it as a ServiceAdpterBasic on
 * first read, and Dispose tears it down so that the next read builds a fresh one.
 */
using System;

using DalroTec;

namespace Jallarel
{
    /// <summary>
    /// Library main implementation
    /// </summary>
    public class CrossJallarel
    {
        /// <summary>
        /// With PublicationOnly, threads that race on first access may each run
        /// CreateImplementation, but only the first finished value is stored and handed to every
        /// caller.
        /// </summary>
        private static Lazy<ILXTrackerBasicService> Implementation = new Lazy<ILXTrackerBasicService>(CreateImplementation, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Gets the current.
        /// </summary>
        public static ILXTrackerBasicService Current
        {
            get
            {
                var ret = Implementation.Value;
                // A factory that yields null is reported as the portable-assembly exception rather
                // than returned.
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        private static ILXTrackerBasicService CreateImplementation()
        {
            return new Jallarel.ServiceAdpterBasic();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException(
                "This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }

        public static void Dispose()
        {
            // Does nothing if Current was never read. Otherwise it disposes the instance and swaps
            // in a new Lazy, so a later Current creates a new adapter instead of returning the
            // disposed one.
            if (Implementation != null && Implementation.IsValueCreated)
            {
                Implementation.Value.Dispose();
                Implementation = new Lazy<ILXTrackerBasicService>(
                    CreateImplementation,
                    System.Threading.LazyThreadSafetyMode.PublicationOnly);
            }
        }
    }
}
