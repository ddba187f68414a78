/*
 * Pairs one order item's id with its cached lottery details for JSON storage; the parameterless
 * constructor lets the serializer rebuild it.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Other
{
    public class CacheItemInfo
    {
        [JsonProperty("itemId")]
        public Guid ItemId { get; set; }

        [JsonProperty("lotteryInfo")]
        public CacheLotteryInfo LotteryInfo { get; set; }

        public CacheItemInfo() { }
        public CacheItemInfo(Guid itemId, CacheLotteryInfo lotteryInfo)
        {
            ItemId = itemId;
            LotteryInfo = lotteryInfo;
        }
    }
}
