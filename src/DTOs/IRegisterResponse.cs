/*
 * Defines the registration reply contract, in which every property is settable and bound to the
 * JSON name in its attribute.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public interface IRegisterResponse
    {
        /// <summary>
        /// This is carried as a plain long rather than a date type.
        /// </summary>
        [JsonProperty("registrationTime")]
        long RegistrationTime { get; set; }

        [JsonProperty("productCode")]
        string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        string TicketNumber { get; set; }

        [JsonProperty("drawNumber")]
        string DrawNumber { get; set; }

        [JsonProperty("ticketPrice")]
        decimal TicketPrice { get; set; }
    }
}
