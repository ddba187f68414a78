/*
 * Carries the JSON body for registering a numeric lottery ticket: product code, main and
 * additional numbers, draw, phone, cashier, price and the split between cash and cashless payment.
 * Several members are getter-only constants (nearestDraw false, addRound false, multiplier 1,
 * isDigitalReceipt false). Newtonsoft.Json still serializes these constants because they are
 * public readable properties. salePlaceInfo is read from application settings each time the object
 * is serialized rather than passed in.
 */
using LormeDor.Front.VelvoLia.Properties;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericRegisterRequest : IRegisterRequest
    {        
        /// <summary>
        /// Parameter order differs from the assignments below: phone comes before operationId, and
        /// cashierName ends up in UserInfo.
        /// </summary>
        public NumericRegisterRequest(string productCode, List<int> numbers, List<int> addNumbers, string drawNumber
            , string phone, string operationId, string cashierName, decimal ticketPrice, decimal cashAmount, decimal cashlessAmount)
        {
            ProductCode = productCode;
            // The lists are stored by reference, so later changes to the caller's list show up
            // when this object is serialized.
            Numbers = numbers;
            AddNumbers = addNumbers;
            PhoneNumber = phone;
            DrawNumber = drawNumber;
            UserInfo = cashierName;
            CashAmount = cashAmount;
            TicketPrice = ticketPrice;
            OperationId = operationId;
            CashlessAmount = cashlessAmount;
        }


        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("numbers")]
        public List<int> Numbers { get; set; }

        [JsonProperty("addNumbers")]
        public List<int> AddNumbers { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("nearestDraw")]
        public bool NearestDraw { get { return false; } }

        [JsonProperty("addRound")]
        public bool AddRound { get { return false; } }

        [JsonProperty("multiplier")]
        public int Multiplier { get { return 1; } }
        
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Reads Settings.Default on every get, so a settings change affects requests serialized
        /// afterwards, even ones built earlier.
        /// </summary>
        [JsonProperty("salePlaceInfo")]
        public string SalePlaceInfo { get { return Settings.Default.SalePlace; } }
        
        [JsonProperty("userInfo")]
        public string UserInfo { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        /// <summary>
        /// Both amounts are stored exactly as given; this class enforces no relation between them
        /// and TicketPrice.
        /// </summary>
        [JsonProperty("cashAmount")]
        public decimal CashAmount { get; set; }

        [JsonProperty("cashlessAmount")]
        public decimal CashlessAmount { get; set; }

        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        [JsonProperty("isDigitalReceipt")]
        public bool IsDigitalReceipt { get { return false; } }
    }
}
