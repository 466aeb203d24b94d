/*
 * Names a permission's outcome: granted or declined.
 */
namespace TrackAndMonitor.Models
{
    public enum PermissionResult
    {
        GRANTED,
        DECLINED
    }
}
