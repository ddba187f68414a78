/*
 * Receives the product code, price and ticket number returned when an instant ticket is validated,
 * bound by camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class InstantValidateTiketResponse : IValidateResponse
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }
    }
}
