/*
 * Wraps a list of entities under an items field to form a restore request body.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.iiko
{
    public class RestoreProductRequest
    {
        public RestoreProductRequest()
        {
            // The list starts empty, so callers can add items without a null check.
            Items = new List<IikoEntity>();
        }

        [JsonProperty("items")]
        public List<IikoEntity> Items { get; set; }
    }
}
