/*
 * Receives a numeric game registration result: the numbers and addNumbers integer lists, draw
 * number, addRound flag, multiplier, price, receipt text and a raw long registration time. A key
 * missing from the JSON leaves its list null rather than empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericRegisterResponse : IRegisterResponse
    {
        [JsonProperty("registrationTime")]
        public long RegistrationTime { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        [JsonProperty("addNumbers")]
        public List<int> AddNumbers { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("addRound")]
        public bool AddRound { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("receiptMessage")]
        public string ReceiptMessage { get; set; }
    }
}
