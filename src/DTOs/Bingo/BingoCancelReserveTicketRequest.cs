/*
 * Identifies a reserved ticket to cancel by product code, ticket number and phone number,
 * serialized under camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoCancelReserveTicketRequest
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Takes the phone number before the ticket number, unlike the property order, so
        /// positional callers must match this signature.
        /// </summary>
        public BingoCancelReserveTicketRequest(string productCode, string phoneNumber, string ticketNumber)
        {
            ProductCode = productCode;
            PhoneNumber = phoneNumber;
            TicketNumber = ticketNumber;
        }
    }
}
