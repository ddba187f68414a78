/*
 * Request body for product list queries. It serializes to productType, set once through the
 * constructor, and a productStatus that is computed rather than stored.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class LotteryType
    {

        /// <summary>
        /// Отображаемое имя типа лотереи
        /// </summary>
        [JsonProperty("productType")]
        public string LotteryTypeName { get; }

        /// <summary>
        /// Статус (всегда ACTIVATED)
        /// </summary>
        [JsonProperty("productStatus")]
        public string Status
        {
            get
            {
                // There is no setter, so the value is written on serialization but callers cannot
                // change it.
                return "ACTIVATED";
            }
        }

        public LotteryType(string lotteryTypeName)
        {
            this.LotteryTypeName = lotteryTypeName;
        }
    }
}
