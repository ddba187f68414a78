/*
 * Carries the JSON body for validating a product's draw by coupon number instead of picked
 * numbers, with addRound fixed at false and multiplier at 1.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericValidateCouponRequest : IValidateRequest
    {
        /// <summary>
        /// drawNumber precedes couponNumber, and both are strings, so swapping the arguments still
        /// compiles.
        /// </summary>
        public NumericValidateCouponRequest(string productCode, string drawNumber, string couponNumber)
        {
            ProductCode = productCode;
            CouponNumber = couponNumber;
            DrawNumber = drawNumber;
        }


        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("couponNumber")]
        public string CouponNumber { get; set; }

        [JsonProperty("addRound")]
        public bool AddRound { get { return false; } }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get { return 1; } }
    }
}
