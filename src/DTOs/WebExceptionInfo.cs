/*
 * Maps an error body: timestamp and code kept as strings, a numeric status, and a message.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class WebExceptionInfo
    {
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// JSON code goes to CodeString and status to HttpStatusCode.
        /// </summary>
        [JsonProperty("code")]
        public string CodeString { get; set; }

        [JsonProperty("status")]
        public int HttpStatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
