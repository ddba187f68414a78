/*
 * Receives the result of a ticket registration: registration time, product code, ticket number,
 * draw number, multiplier, price and receiptMessage text, each bound by its camel-case JSON key.
 * The class has only the implicit parameterless constructor, so the serializer can create it
 * directly.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoRegisterTicketResponse : IRegisterResponse
    {
        [JsonProperty("registrationTime")]
        public long RegistrationTime { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("receiptMessage")]
        public string ReceiptMessage { get; set; }
    }
}
