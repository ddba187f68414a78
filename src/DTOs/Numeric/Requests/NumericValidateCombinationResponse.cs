/*
 * Receives only the ticket price returned when a numeric combination is validated.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests
{
    public class NumericValidateCombinationResponse : IValidateResponse
    {
        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }
    }
}
