/*
 * Builds the JSON body for cancelling a ticket registration from the original registration request
 * and the ticket number.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public class CancelRegisterTiketRequest
    {
        [JsonProperty("salePlaceInfo")]
        public string SalePlaceInfo { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        [JsonProperty("productCode")]
        public string ProductCode { get; set; }

        public CancelRegisterTiketRequest(IRegisterRequest registerRequest, string ticketNumber)
        {
            OperationId = registerRequest.OperationId;
            TicketNumber = ticketNumber;
            SalePlaceInfo = registerRequest.SalePlaceInfo;
            // The product code is the first six characters of the ticket number, so "123456789012"
            // gives "123456". A shorter number throws ArgumentOutOfRangeException, and null throws
            // NullReferenceException.
            ProductCode = ticketNumber.Substring(0, 6);
        }

    }
}
