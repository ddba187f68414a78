/*
 * Keeps an instant-ticket win check and its win registration together: each request with its
 * response. All four properties start as null until they are set.
 */
using LormeDor.Front.VelvoLia.Models.DTOs.Instant;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Request;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Response;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Cache
{
    public class InstantlyLottarryInfo
    {
        public VerifyInstantTicketWinRequest VerifyRequest { get; set; }

        public VerifyInstantTicketWinResponse VerifyResponse { get; set; }

        public RegisterWinRequest WinRegisterRequest { get; set; }

        public RegisterWinResponse WinRegisterResponse { get; set; }
    }
}
