/*
 * Lists the lottery products and their limits. Numeric lotteries give the maximum value of main
 * and additional numbers. Bingo lotteries give the maximum value and count of favourite numbers,
 * plus a print grid template.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Common
{
    public class LotteryConfig
    {
        /// <summary>
        /// Both lists start empty, so a config with a missing field still has empty lists.
        /// Newtonsoft's default handling adds JSON items into these existing lists. An explicit
        /// JSON null still replaces them with null.
        /// </summary>
        public LotteryConfig()
        {
            NumericLotterys = new List<NumericLottery>();
            BingoLotterys = new List<BingoLottery>();
        }

        [JsonProperty("numericLottery")]
        public List<NumericLottery> NumericLotterys { get; set; }

        [JsonProperty("bingoLottery")]
        public List<BingoLottery> BingoLotterys { get; set; }
    }

    public class NumericLottery
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        [JsonProperty("mainNumbersMaxValue")]
        public int MainNumbersMaxValue { get; set; }

        [JsonProperty("additionalNumbersMaxValue")]
        public int AdditionalNumbersMaxValue { get; set; }
    }

    public class BingoLottery
    {
        [JsonProperty("productCode")]
        public String ProductCode { get; set; }

        /// <summary>
        /// This limit and FavoriteNumbersCount together bound the favourite list in a
        /// BingoTicketRequest. For example, max value 90 and count 5 allow five numbers from 1 to
        /// 90, but nothing here enforces it.
        /// </summary>
        [JsonProperty("favoriteNumbersMaxValue")]
        public int FavoriteNumbersMaxValue { get; set; }

        [JsonProperty("favoriteNumbersCount")]
        public int FavoriteNumbersCount { get; set; }

        [JsonProperty("printTemplate")]
        public PrintTemplate PrintTemplate { get; set; }
    }

    public class PrintTemplate
    {
        [JsonProperty("grid")]
        public String Grid { get; set; }
    }
}
