/*
 * Key-value model read from the JSON fields "key" and "value". It inherits Id and UpdatedAt from
 * BaseModel, and its setters also go through SetPropertyChanged.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace TrackAndMonitor.Models
{
    public class CmsData : BaseModel
    {
        private string _key;
        [JsonProperty("key")]
        public string Key
        {
            get => _key;
            set { SetPropertyChanged(ref _key, value); }
        }

        private string _value;
        [JsonProperty("value")]
        public string Value
        {
            get => _value;
            set { SetPropertyChanged(ref _value, value); }
        }
    }
}
