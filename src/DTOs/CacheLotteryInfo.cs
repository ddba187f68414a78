/*
 * Holds one lottery sale as a JSON-serializable snapshot: the chosen product, the validate and
 * register request/response pairs, a bingo ticket reservation, the phone, the price and the picked
 * numbers. Newtonsoft.Json writes each member under the name in its attribute, and reference-type
 * members that are null are left out of the output. The request and response members are typed as
 * interfaces, so any class implementing them can be stored.
 */
using LormeDor.Front.VelvoLia.Models.DTOs.Bingo;
using LormeDor.Front.VelvoLia.Models.DTOs.Other;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class CacheLotteryInfo
    {
        [JsonProperty("type")]
        public CacheLotteryType Type { get; set; }

        [JsonProperty("selectedProduct", NullValueHandling = NullValueHandling.Ignore)]
        public ProductInfoBase SelectedProduct { get; set; }

        [JsonProperty("validateRequest", NullValueHandling = NullValueHandling.Ignore)]
        public IValidateRequest ValidateRequest { get; set; }

        [JsonProperty("validateResponse", NullValueHandling = NullValueHandling.Ignore)]
        public IValidateResponse ValidateResponse { get; set; }

        [JsonProperty("registerRequest", NullValueHandling = NullValueHandling.Ignore)]
        public IRegisterRequest RegisterRequest { get; set; }

        [JsonProperty("registerResponse", NullValueHandling = NullValueHandling.Ignore)]
        public IRegisterResponse RegisterResponse { get; set; }

        [JsonProperty("reserveTicketResponse", NullValueHandling = NullValueHandling.Ignore)]
        public BingoReserveTicketResponse ReserveTicketResponse { get; set; }

        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore cannot apply to a non-nullable decimal, so tiketPrice is always
        /// written, as 0 when unset.
        /// </summary>
        [JsonProperty("tiketPrice", NullValueHandling = NullValueHandling.Ignore)]
        public decimal TiketPrice { get; set; }

        [JsonProperty("numbers", NullValueHandling = NullValueHandling.Ignore)]
        public List<int> Numbers { get; set; }

        /// <summary>
        /// Same as the price: a plain bool is never null, so false is still written.
        /// </summary>
        [JsonProperty("isRegisterResponseError", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsRegisterResponseError { get; set; }
    }
}
