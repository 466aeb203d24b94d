/*
 * Bindable model holding a device token, a platform and a notification registration ID. Each
 * setter passes its backing field and the new value to SetPropertyChanged from BaseModel.
 */
namespace TrackAndMonitor.Models
{
    public class User : BaseModel
    {
        private string deviceToken;
        private string devicePlatform;
        private string notificationRegistrationId;

        public string DeviceToken
        {
            get => deviceToken;
            set => SetPropertyChanged(ref deviceToken, value);
        }


        public string DevicePlatform
        {
            get => devicePlatform;
            set => SetPropertyChanged(ref devicePlatform, value);
        }

        public string NotificationRegistrationId
        {
            get => notificationRegistrationId;
            set => SetPropertyChanged(ref notificationRegistrationId, value);
        }
    }
}
