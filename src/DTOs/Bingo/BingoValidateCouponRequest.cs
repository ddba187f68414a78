/*
 * Builds a bingo coupon check for one product, draw and coupon number. It shares IValidateRequest
 * with the ticket check.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoValidateCouponRequest : IValidateRequest
    {
        public BingoValidateCouponRequest(String productCode, String drawNumber, String couponNumber)
        {
            ProductCode = productCode;
            CouponNumber = couponNumber;
            // The constructor does not check its arguments, so null strings are kept and serialize
            // as null fields.
            DrawNumber = drawNumber;
        }

        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        [JsonProperty("couponNumber")]
        public String CouponNumber { get; set; }

        [JsonProperty("drawNumber")]
        public String DrawNumber { get; set; }

        /// <summary>
        /// This property is get-only, so it serializes as 1 on every request and nothing can change
        /// it.
        /// </summary>
        [JsonProperty("multiplier")]
        public int Multiplier => 1;
    }
}
