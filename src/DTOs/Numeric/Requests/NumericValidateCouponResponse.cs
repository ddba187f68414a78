/*
 * Receives a validated numeric coupon: product code, its numbers and addNumbers lists, and
 * ticketPrice and additionalPrice as two decimals that this class keeps separate rather than
 * summing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericValidateCouponResponse : IValidateResponse
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        [JsonProperty("addNumbers")]
        public List<int> AddNumbers { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("additionalPrice")]
        public decimal AdditionalPrice { get; set; }
    }
}
