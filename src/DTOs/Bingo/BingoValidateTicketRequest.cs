/*
 * Builds a bingo check for a single ticket number under a product code, with a fixed multiplier.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoValidateTicketRequest : IValidateRequest
    {
        public BingoValidateTicketRequest(String productCode, String ticketNumber)
        {
            ProductCode = productCode;
            TicketNumber = ticketNumber;
        }

        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        /// <summary>
        /// This property has no setter, so every serialized request carries multiplier 1.
        /// </summary>
        [JsonProperty("multiplier")]
        public int Multiplier => 1;

        [JsonProperty("ticketNumber")]
        public String TicketNumber { get; set; }
    }
}
