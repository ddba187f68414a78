/*
 * Builds the body that registers an instant ticket by its number, price and cash and cashless
 * payment split, with the cashier name sent as userInfo and the sale place read from settings on
 * each access. It has no multiplier, draw or phone key.
 */
using Newtonsoft.Json;
using LormeDor.Front.VelvoLia.Properties;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class InstantRegisterTicketRequest : IRegisterRequest
    {
        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("salePlaceInfo")]
        public string SalePlaceInfo => Settings.Default.SalePlace;

        [JsonProperty("userInfo")]
        public string UserInfo { get; set; }

        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("cashAmount")]
        public decimal CashAmount { get; set; }
        
        [JsonProperty("cashlessAmount")]
        public decimal CashlessAmount { get; set; }

        /// <summary>
        /// The constructor never sets this, so while it is null the productCode key is left out of
        /// the JSON entirely; it appears only after a caller assigns a value.
        /// </summary>
        [JsonProperty("productCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ProductCode { get; set; }

        public InstantRegisterTicketRequest(string ticketNumber, string operationId, string cashierName, decimal ticketPrice, decimal cashAmount, decimal cashlessAmount)
        {
            UserInfo = cashierName;
            TicketNumber = ticketNumber;
            CashAmount = cashAmount;
            CashlessAmount = cashlessAmount;
            TicketPrice = ticketPrice;
            OperationId = operationId;
        }
    }
}
