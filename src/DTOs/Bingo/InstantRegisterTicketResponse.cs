/*
 * Receives an instant ticket registration, binding only registrationTime and ticketNumber from the
 * JSON.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class InstantRegisterTicketResponse : IRegisterResponse
    {
        [JsonProperty("registrationTime")]
        public long RegistrationTime { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }
        
        /// <summary>
        /// These three properties are ignored by the serializer, so after deserialization they hold
        /// null, null and 0 until code assigns them.
        /// </summary>
        [JsonIgnore]
        public string ProductCode { get; set; }

        [JsonIgnore]
        public string DrawNumber { get; set; }
        
        [JsonIgnore]
        public decimal TicketPrice { get; set; }
    }
}
