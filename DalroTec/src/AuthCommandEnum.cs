/*
 * Numbers the commands sent to a tracker, from one to seven.
 */
namespace DalroTec
{
    public enum AuthCommandEnum
    {
        SaveAndReset = 1,
        NvSetVariable = 2,
        NvGetVariable = 3,
        NvDefaults = 4,
        ConsoleCommand = 5,
        ConsolePartialCommand = 6,
        ProgramWifi = 7,
        FragmentStart = 65535,
        /// <summary>
        /// Shares the value 65535 with FragmentStart, so the two names are equal as values.
        /// </summary>
        Fragment = 65535
    }
}
