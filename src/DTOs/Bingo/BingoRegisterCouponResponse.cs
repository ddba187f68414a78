/*
 * Receives the server's answer to a coupon registration: the registered ticket number and product
 * code, its draw, price and multiplier, and the registration time as a raw long, each bound by its
 * camel-case JSON key.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoRegisterCouponResponse : IRegisterResponse
    {
        [JsonProperty("registrationTime")]
        public long RegistrationTime { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("drawNumber")]
        public string DrawNumber { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }

        [JsonProperty("multiplier")]
        public int Multiplier { get; set; }
    }
}
