/*
 * Holds a bingo ticket-generation request as JSON: a product code, the player's favourite numbers
 * and how many combinations to generate.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Bingo
{
    public class BingoTicketRequest
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        /// <summary>
        /// The JSON name is combinationCount, so the server sees this as a combination count. The
        /// constructor fixes it at 12.
        /// </summary>
        [JsonProperty("combinationCount")]
        public int TicketQuantity { get; set; }

        [JsonProperty("favoriteNumbers")]
        public List<int> FavouriteNumbers { get; set; }

        public BingoTicketRequest(string productCode, List<int> favouriteNumbers)
        {
            ProductCode = productCode;
            TicketQuantity = 12;
            // The list is stored as the caller's reference, without a copy or a check. A null list
            // serializes as null.
            FavouriteNumbers = favouriteNumbers;
        }
    }
}
