/*
 * Formats log text: each member takes a tracker or a data string and returns a string, and an
 * instance is installed through ILXTrackerBasicService.SetLogAdpter.
 */
namespace DalroTec
{
    public interface ILogAdpter
    {
        string FindTrackerLog(ILXTracker tracker);

        string UpdateTrackerLog(ILXTracker tracker);

        string TrackerConnectStateChangedLog(ILXTracker tracker,string status);

        string WriteToTrackerLog(string data);

        string ReadFromTrackerLog(string data);
    }
}
