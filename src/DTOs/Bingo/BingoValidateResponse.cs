/*
 * Maps two kinds of bingo validation reply, both as IValidateResponse. One echoes the draw and
 * ticket number with the price. The other returns the ticket's numbers, their formatted strings
 * and the price.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoValidateTiketResponse : IValidateResponse
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        /// <summary>
        /// The price is a decimal, so values such as 1.50 round-trip exactly.
        /// </summary>
        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("drawNumber")]
        public String DrawNumber { get; set; }

        [JsonProperty("ticketNumber")]
        public String TicketNumber { get; set; }
    }

    public class BingoValidateResponse : IValidateResponse
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        /// <summary>
        /// This list and Numbers come as separate JSON fields. Nothing here checks that they have
        /// the same length or order.
        /// </summary>
        [JsonProperty("numbersFormatted")]
        public List<String> NumbersFormatted { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }
    }
}
