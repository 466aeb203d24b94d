/*
 * Bindable zone with an ID, a friendly name, centre coordinates and a radius, mapped to camelCase
 * JSON keys through Newtonsoft attributes. Each setter passes its backing field to
 * SetPropertyChanged from BaseModel. Copy builds a separate Zone with the same values.
 */
using Newtonsoft.Json;

namespace TrackAndMonitor.Models
{
    public class Zone : BaseModel
    {
        private string zoneId;
        private string friendlyName;
        private double latitude;
        private double longitude;
        private double radius;

        /// <summary>
        /// The JSON keys are set explicitly, so renaming a property does not change the serialized
        /// names.
        /// </summary>
        [JsonProperty("zoneId")]
        public string ZoneId
        {
            get => zoneId;
            set => SetPropertyChanged(ref zoneId, value);
        }

        [JsonProperty("friendlyName")]
        public string FriendlyName
        {
            get => friendlyName;
            set => SetPropertyChanged(ref friendlyName, value);
        }

        [JsonProperty("latitude")]
        public double Latitude
        {
            get => latitude;
            set => SetPropertyChanged(ref latitude, value);
        }

        [JsonProperty("longitude")]
        public double Longitude
        {
            get => longitude;
            set => SetPropertyChanged(ref longitude, value);
        }

        [JsonProperty("radius")]
        public double Radius
        {
            get => radius;
            set => SetPropertyChanged(ref radius, value);
        }

        /// <summary>
        /// Coordinates are assigned to the backing fields and raise no change notification, while
        /// ZoneId and FriendlyName go through their setters.
        /// </summary>
        public Zone Copy()
        {
            // All fields are strings or doubles, so edits to the copy leave the original
            // unchanged.
            return new Zone
            {
                latitude = this.latitude,
                longitude = this.longitude,
                radius = this.radius,
                ZoneId = this.ZoneId,
                FriendlyName = this.FriendlyName
            };
        }
    }
}
