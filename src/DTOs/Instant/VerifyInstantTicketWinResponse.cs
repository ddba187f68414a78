using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Instant
{
    /// <summary>
    /// Receives a win check result: product code, ticket number, ticket and pay statuses as plain
    /// strings, and ticketPrize as a decimal amount, each bound by its camel-case key.
    /// </summary>
    public class VerifyInstantTicketWinResponse
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("ticketStatus")]
        public string TicketStatus { get; set; }

        [JsonProperty("payStatus")]
        public string PayStatus { get; set; }

        [JsonProperty("ticketPrize")]
        public decimal TicketPrize { get; set; }
    }
}
