/*
 * Holds one draw's details as mapped from JSON. The three dates stay as raw long values and the
 * jackpot is a decimal.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class DrawInfo
    {
        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("drawDate")]
        public long DrawDate { get; set; }

        [JsonProperty("jackpotFinal")]
        public decimal JackpotFinal { get; set; }

        [JsonProperty("startDate")]
        public long StartDate { get; set; }

        [JsonProperty("salesDeadline")]
        public long SalesDeadline { get; set; }
    }
}
