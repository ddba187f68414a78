
namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    /// <summary>
    /// Cancellation payload built from an earlier registration request, reusing its operation id
    /// and sale place.
    /// </summary>
    public class CancelRegisterTiketRequest
    {
        [Newtonsoft.Json.JsonProperty("salePlaceInfo")]
        public string SalePlaceInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("operationId")]
        public string OperationId { get; set; }

        [Newtonsoft.Json.JsonProperty("productCode")]
        public string ProductCode { get; set; }

        public CancelRegisterTiketRequest(IRegisterRequest registerRequest, string ticketNumber)
        {
            OperationId = registerRequest.OperationId;
            TicketNumber = ticketNumber;
            SalePlaceInfo = registerRequest.SalePlaceInfo;
            // The product code is taken as the first 6 characters of the ticket number. A shorter
            // ticket number throws ArgumentOutOfRangeException.
            ProductCode = ticketNumber.Substring(0, 6);
        }

    }
}
