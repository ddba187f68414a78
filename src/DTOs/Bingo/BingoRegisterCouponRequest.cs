/*
 * Builds the JSON body that registers a bingo coupon for a given draw, with the ticket price, cash
 * amount, phone, operation id and cashier name supplied by the caller. Several keys come from
 * get-only properties instead of being set: nearestDraw is always false, multiplier is always 1
 * and isDigitalReceipt is always false. salePlaceInfo is read from application settings each time
 * the property is read, so serialization picks up the setting current at that moment.
 */
using Newtonsoft.Json;
using LormeDor.Front.VelvoLia.Properties;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoRegisterCouponRequest : IRegisterRequest
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("couponNumber")]
        public string CouponNumber { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("nearestDraw")]
        public bool NearestDraw => false;

        [JsonProperty("multiplier")]
        public int Multiplier => 1;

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
        /// Takes no cashless amount, so CashlessAmount stays 0 unless it is assigned after
        /// construction; with price 100 and cashAmount 100 the body carries cashAmount 100 and
        /// cashlessAmount 0.
        /// </summary>
        public BingoRegisterCouponRequest(string productCode, string couponNumber, string drawNumber, string phone, string operationId, string cashierName, decimal ticketPrice, decimal cashAmount)
        {
            ProductCode = productCode;
            CouponNumber = couponNumber;
            PhoneNumber = phone;
            DrawNumber = drawNumber;
            UserInfo = cashierName;
            CashAmount = cashAmount;
            TicketPrice = ticketPrice;
            OperationId = operationId;
        }
    }
}
