/*
 * Maps a product description from JSON: code, name, type, status, barcode, price limits, bounds on
 * main and additional numbers, draws and the draw and sell-until times. ProductInfoDetailed adds
 * mechanic, add price, allowed draw count and multiplier, and jurInfo. It also redeclares Draws
 * with new as an IEnumerable under the same JSON name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class ProductInfoBase
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("productName")]
        public string ProductName { get; set; }

        [JsonProperty("productType")]
        public string ProductType { get; set; }

        [JsonProperty("productStatus")]
        public string ProductStatus { get; set; }

        /// <summary>
        /// The JSON key ean13 is bound to Barcode.
        /// </summary>
        [JsonProperty("ean13")]
        public string Barcode { get; set; }

        [JsonProperty("productPrize")]
        public decimal ProductPrize { get; set; }

        [JsonProperty("minPrice")]
        public decimal MinPrice { get; set; }

        [JsonProperty("maxPrice")]
        public decimal MaxPrice { get; set; }

        [JsonProperty("multibet")]
        public bool Multibet { get; set; }

        [JsonProperty("mainNumbersMin")]
        public int MainNumbersMin { get; set; }

        [JsonProperty("mainNumbersMax")]
        public int MainNumbersMax { get; set; }    

        [JsonProperty("addNumbersMin")]
        public int AddNumbersMin { get; set; }

        [JsonProperty("addNumbersMax")]
        public int AddNumbersMax { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("draws")]
        public List<DrawInfo> Draws { get; set; }

        /// <summary>
        /// Both times arrive as raw long numbers and are not converted here.
        /// </summary>
        [JsonProperty("drawDate")]
        public long DrawDate { get; set; }

        [JsonProperty("sellUntilDate")]
        public long SellUntilDate { get; set; }

        [JsonProperty("vglName")]
        public string VglName { get; set; }
    }

    public class ProductInfoDetailed : ProductInfoBase
    {        
        [JsonProperty("mechanic")]
        public string Mechanic { get; set; }

        [JsonProperty("addPrice")]
        public decimal AddPrice { get; set; }

        /// <summary>
        /// Declared as byte, so these values hold only 0 to 255.
        /// </summary>
        [JsonProperty("allowDrawCount")]
        public byte AllowDrawCount { get; set; }

        [JsonProperty("allowMultiplier")]
        public byte AllowMultiplier { get; set; }

        /// <summary>
        /// This hides the base Draws rather than overriding it, so there are two separate
        /// properties. A value set through a ProductInfoDetailed reference is not seen through a
        /// ProductInfoBase reference, and the reverse.
        /// </summary>
        [JsonProperty("draws")]
        public new IEnumerable<DrawInfo> Draws { get; set; }

        [JsonProperty("jurInfo")]
        public string JurInfo { get; set; }
    }

}
