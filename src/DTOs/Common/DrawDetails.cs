using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Common
{
    /// <summary>
    /// Describes one completed draw as JSON: product, draw number and date, the main and sub
    /// numbers drawn, the ticket count, the win amount and the final jackpot.
    /// </summary>
    public class DrawDetails
    {
        [JsonProperty("productType")]
        public String ProductType { get; set; }

        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        [JsonProperty("drawNumber")]
        public String DrawNumber { get; set; }

        [JsonProperty("drawDate")]
        public DateTime DrawDate { get; set; }

        [JsonProperty("main")]
        public List<int> Main { get; set; }

        /// <summary>
        /// If the JSON has no sub field, this stays null rather than empty, so callers must check
        /// for null before looping.
        /// </summary>
        [JsonProperty("sub")]
        public List<int> Sub { get; set; }

        [JsonProperty("ticketCount")]
        public int TicketCount { get; set; }

        [JsonProperty("winAmount")]
        public int WinAmount { get; set; }

        [JsonProperty("jackpotFinal")]
        public int JackpotFinal { get; set; }

        /// <summary>
        /// Both detail fields are typed as object. A JSON object or array here deserializes with
        /// Newtonsoft as a JObject or JArray, and its content is not checked.
        /// </summary>
        [JsonProperty("bingoDetails")]
        public object BingoDetails { get; set; }

        [JsonProperty("digitalDetails")]
        public object DigitalDetails { get; set; }
    }
}
