/*
 * Maps a bingo ticket-generation reply: a product code and a list of tickets, each with a
 * combination number, its numbers and a formatted form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoTicketsResponse
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        [JsonProperty("tickets")]
        public List<BingoTicketResponse> Tickets { get; set; }
    }

    public class BingoTicketResponse
    {
        [JsonProperty("combinationNumber")]
        public String CombinationNumber { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        /// <summary>
        /// Typed as object so any JSON shape is accepted. With Newtonsoft, nested JSON arrives as a
        /// JToken (a JArray or JObject) rather than a typed list.
        /// </summary>
        [JsonProperty("numbersFormatted")]
        public object NumbersFormatted { get; set; }
    }
}
