/*
 * Base model that gives every subclass a JSON-mapped Id and a nullable UpdatedAt, both assigned
 * through the inherited SetPropertyChanged. It also has an IsDirty flag and two virtual hooks that
 * subclasses may override.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
namespace TrackAndMonitor.Models
{
    public class BaseModel : BaseNotify
    {
        private string _id;
        [JsonProperty("id")]
        public string Id
        {
            get => _id;
            set { SetPropertyChanged(ref _id, value); }
        }

        private DateTime? _updatedAt;
        public DateTime? UpdatedAt
        {
            get => _updatedAt;
            set { SetPropertyChanged(ref _updatedAt, value); }
        }

        /// <summary>
        /// JsonIgnore keeps this flag out of serialized JSON and leaves it untouched when JSON is
        /// read.
        /// </summary>
        [JsonIgnore]
        public bool IsDirty { get; set; }

        public virtual void LocalRefresh()
        {
            // do nothing
        }

        /// <summary>
        /// When the caller is omitted, CallerMemberName fills in the name of the calling member.
        /// </summary>
        public virtual void NotifyPropertiesChanged([CallerMemberName] string caller = "")
        {
           // do  nothing
        }
    }
}
