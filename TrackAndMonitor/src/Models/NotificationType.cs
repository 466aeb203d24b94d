/*
 * Gives notification kinds explicit integer codes covering device and zone events, sharing
 * requests and responses, loss and recovery, deletions, invites and location requests. The codes
 * have gaps, such as 2, 3, 6, 19 and 34 to 40, so the values are not contiguous and any new kind
 * needs a code that doesn't clash.
 */
namespace TrackAndMonitor.Models
{
    public enum NotificationType
    {
        UNKNOWN = 0,
        DeviceAdded = 1,
        DeviceFound = 4,
        ZoneAdded = 5,
        DeviceBatteryLow = 7,
        DeviceSharingRequested = 8,
        DeviceSharingAccepted = 9,
        DeviceSharingRejected = 10,
        ZoneSharingRequested = 11,
        ZoneSharingAccepted = 12,
        ZoneSharingRejected = 13,
        DeviceEnteredZone = 14,
        DeviceLeftZone = 15,
        DeviceInsideZone = 16,
        DeviceOutsideZone = 17,
        ZoneRecipeRemoved = 18,
        MaxDeviceCountReached = 20,
        DeviceMarkedAsLost = 21,
        DeviceMarkedAsFound = 22,
        RecipeRemoved_DeviceDeleted = 23,
        RecipeRemoved_DeviceSharingRemoved = 24,
        DeviceDeleted = 25,
        DeviceDeletedByAdmin = 26,
        DeviceSharingRemoved = 27,
        ZoneSharingRemoved = 28,
        ZoneDeleted = 29,
        InviteAccepted = 30,
        NewUserJoined = 31,
        RecipeRemoved_DeviceDeletedAdmin = 32,
        DeviceDeletedAdminNotif = 33,
        RequestLocation = 41,
        RequestLocationCallback = 42
    }
}
