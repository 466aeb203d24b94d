/*
 * Empty types marked obsolete as errors, so any use fails to compile and names the replacement.
 */
using System;

namespace Jallarel
{
    [Obsolete("No used any more, replaced by LXTracker", true)]
    public class LXBluetoothTracker
    {
    }

    [Obsolete("No used any more, replaced by LXTrackerService", true)]
    public class LXBluetoothTrackerService
    {
    }
}
