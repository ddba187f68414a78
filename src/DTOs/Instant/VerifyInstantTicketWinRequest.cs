/*
 * Carries the product code, ticket number and verification code used to check whether an instant
 * ticket has won.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Instant
{
    public class VerifyInstantTicketWinRequest
    {
        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("verificationCode")]
        public string VerificationCode { get; set; }

        /// <summary>
        /// The parameterless constructor lets the serializer create the object and fill its
        /// properties from JSON; the other constructor sets all three at once.
        /// </summary>
        public VerifyInstantTicketWinRequest() { }
        public VerifyInstantTicketWinRequest(string productCode, string ticketNumber, string verificationCode)
        {
            ProductCode = productCode;
            TicketNumber = ticketNumber;
            VerificationCode = verificationCode;
        }
    }
}
