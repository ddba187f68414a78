/*
 * Defines a validation reply contract that carries only the ticket price.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public interface IValidateResponse
    {

        [JsonProperty("ticketPrice")]
        decimal TicketPrice { get; set; }
    }
}
