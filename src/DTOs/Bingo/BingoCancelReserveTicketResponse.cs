/*
 * Receives the product code, ticket number and phone number returned for a cancelled reservation,
 * each bound by its camel-case JSON key.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoCancelReserveTicketResponse
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }
    }
}
