/*
 * Builds the body that validates an instant ticket by product code and ticket number; multiplier
 * is a get-only property, so every request sends 1.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class InstantValidateTicketRequest : IValidateRequest
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier => 1;

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        public InstantValidateTicketRequest(string productCode, string ticketNumber)
        {
            ProductCode = productCode;
            TicketNumber = ticketNumber;
        }
    }
}
