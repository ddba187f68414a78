/*
 * Receives the registration time of a recorded win as a raw long.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Instant.Response
{
    public class RegisterWinResponse
    {
        [JsonProperty("registrationTime")]
        public long RegistrationTime { get; set; }
    }
}
