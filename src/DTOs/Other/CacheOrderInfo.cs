/*
 * Holds an order's cached item entries under the itemsInfo key; the list is null until it is
 * assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Other
{
    public class CacheOrderInfo
    {
        [JsonProperty("itemsInfo")]
        public List<CacheItemInfo> ItemsInfoList { get; set; }

        public CacheOrderInfo() { }
    }
}
