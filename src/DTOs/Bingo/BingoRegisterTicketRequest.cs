/*
 * Builds the JSON body that registers a bingo ticket, carrying the ticket number, price, cash and
 * cashless payment split, phone, operation id and cashier name. Unlike the coupon request it has
 * no drawNumber key. The multiplier, nearestDraw and isDigitalReceipt keys are constant, and
 * salePlaceInfo is read from application settings on every access.
 */
using Newtonsoft.Json;
using LormeDor.Front.VelvoLia.Properties;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoRegisterTicketRequest : IRegisterRequest
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier => 1;

        [JsonProperty("nearestDraw")]
        public bool NearestDraw => false;

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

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

        [JsonProperty("isDigitalReceipt")]
        public bool IsDigitalReceipt => false;

        /// <summary>
        /// Nothing here checks that cashAmount plus cashlessAmount equals ticketPrice; a price of
        /// 150 paid as 100 cash and 50 cashless is passed through unchanged, and so is any other
        /// split.
        /// </summary>
        public BingoRegisterTicketRequest(string productCode, string ticketNumber, string phone, string operationId, string cashierName, decimal ticketPrice, decimal cashAmount, decimal cashlessAmount)
        {
            UserInfo = cashierName;
            ProductCode = productCode;
            TicketNumber = ticketNumber;
            PhoneNumber = phone;
            CashAmount = cashAmount;
            CashlessAmount = cashlessAmount;
            TicketPrice = ticketPrice;
            OperationId = operationId;
        }
    }
}
