using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    /// <summary>
    /// Product details that include the draw. The dates are the service's numeric timestamps and
    /// are left for display code to convert.
    /// </summary>
    public class ProductInfo : ProductInfoBase
    {
        /// <summary>
        /// Номер тиража
        /// </summary>
        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        /// <summary>
        /// Дата розыгрыша билета (приводить к формату)
        /// </summary>
        [JsonProperty("drawDate")]
        public long DrawDate { get; set; }

        /// <summary>
        /// Крайняя дата продажи билета (приводить к формату)
        /// </summary>
        [JsonProperty("sellUntilDate")]
        public long SellUntilDate { get; set; }
    }
}
