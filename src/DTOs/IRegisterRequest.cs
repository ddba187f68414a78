/*
 * Defines the registration request contract, mapping each property to the JSON name given in its
 * JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public interface IRegisterRequest
    {
        [JsonProperty("productCode")]
        string ProductCode { get; set; }

        /// <summary>
        /// The interface declares only a getter, so each implementer decides whether this value can
        /// be set.
        /// </summary>
        [JsonProperty("salePlaceInfo")]
        string SalePlaceInfo { get; }

        [JsonProperty("userInfo")]
        string UserInfo { get; set; }
        [JsonProperty("operationId")]
        string OperationId { get; }

        [JsonProperty("ticketPrice")]
        decimal TicketPrice { get; set; }
    }
}
