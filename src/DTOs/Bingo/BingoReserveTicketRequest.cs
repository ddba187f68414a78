/*
 * Builds the body that reserves a bingo ticket for a chosen combination in a given draw, keyed by
 * product code and phone number.
 */
using Newtonsoft.Json;
using LormeDor.Front.VelvoLia.Properties;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoReserveTicketRequest
    {
        [JsonProperty("salePlaceInfo")]
        public string SalePlaceInfo { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("combinationNumber")]
        public string CombinationNumber { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        public BingoReserveTicketRequest(string productCode, string phoneNumber, string combinationNumber, string drawNumber)
        {
            // Unlike the register requests, this one copies the sale place from settings once,
            // here, so a settings change after construction does not reach this request.
            SalePlaceInfo = Settings.Default.SalePlace;
            ProductCode = productCode;
            PhoneNumber = phoneNumber;
            CombinationNumber = combinationNumber;
            DrawNumber = drawNumber;
        }
    }
}
