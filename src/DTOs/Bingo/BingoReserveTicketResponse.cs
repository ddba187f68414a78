/*
 * Receives a reservation's ticket number, its price and reserveUntilTime, a raw long that this
 * class does not convert.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoReserveTicketResponse
    {
        [JsonProperty("reserveUntilTime")]
        public long ReserveUntilTime { get; set; }

        [JsonProperty("ticketNumber")]
        public string TicketNumber { get; set; }

        [JsonProperty("ticketPrice")]
        public decimal TicketPrice { get; set; }
    }
}
