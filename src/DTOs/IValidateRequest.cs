/*
 * Defines a validation request contract with a settable product code and a read-only multiplier.
 */
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    public interface IValidateRequest
    {
        [JsonProperty("productCode")]
        string ProductCode { get; set; }

        [JsonProperty("multiplier")]
        int Multiplier { get; }
    }
}
