/*
 * JSON response model: JsonProperty attributes map each property to a camelCase key. A payload
 * carries a status code, a time, a correlation ID, a message, an errors list, and the user's ID,
 * names and image ID. Each Error holds a string code and a message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TrackAndMonitor.Models
{
    public class UserDetails
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("applicationLabel")]
        public string ApplicationLabel { get; set; }

        [JsonProperty("time")]
        public DateTime Time { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Stays null when the payload has no errors key.
        /// </summary>
        [JsonProperty("errors")]
        public List<Error> Errors { get; set; }

        [JsonProperty("euid")]
        public string Euid { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("nickName")]
        public string NickName { get; set; }

        [JsonProperty("imageId")]
        public string ImageId { get; set; }
    }

    public class Error
    {
        /// <summary>
        /// A string here, unlike the int Code of UserDetails, so a non-numeric error code still
        /// deserializes.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
