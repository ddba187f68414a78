/*
 * Builds the body that registers payout of an instant ticket win: ticket number, verification code
 * and operation id, with payPlaceInfo read from settings on each access and userInfo set to a
 * fixed literal.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Instant.Request
{
    public class RegisterWinRequest
    {
        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("verificationCode")]
        public string VerificationCode { get; set; }

        [JsonProperty("payPlaceInfo")]
        public string PayPlaceInfo => Properties.Settings.Default.SalePlace;

        [JsonProperty("userInfo")]
        public string UserInfo => "iiko";

        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        public RegisterWinRequest() { }
        /// <summary>
        /// Copies only the ticket number and verification code from the verify request and drops
        /// its product code; passing null throws NullReferenceException.
        /// </summary>
        public RegisterWinRequest(VerifyInstantTicketWinRequest verifyInstantTicketWinRequest, string operationId)
        {
            TicketNumber = verifyInstantTicketWinRequest.TicketNumber;
            VerificationCode = verifyInstantTicketWinRequest.VerificationCode;
            OperationId = operationId;
        }
    }
}
