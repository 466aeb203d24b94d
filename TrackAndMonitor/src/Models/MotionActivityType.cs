/*
 * Lists motion activity kinds, with UNKNOWN first and so zero.
 */
namespace TrackAndMonitor.Models
{
    public enum MotionActivityType
    {
        UNKNOWN,
        STATIONARY,
        WALKING,
        RUNNING,
        INVEHICLE,
        ONBICYCLE,
        ONFOOT
    }
}
