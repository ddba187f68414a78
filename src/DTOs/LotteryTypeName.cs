using System.ComponentModel;

namespace LormeDor.Front.VelvoLia.Models.DTOs
{
    /// <summary>
    /// Назив лутрије:
    /// 1 - Бинго лотерија
    /// 2 - Numeric Lottery
    /// 3 - Instant Lottery
    /// </summary>
    public enum LotteryTypeName
    {
        /// <summary>
        /// Default value of the enum, meaning no lottery type is set.
        /// </summary>
        NONE,

        /// <summary>
        /// Description attributes hold the display names for each lottery type.
        /// </summary>
        [Description("Бинго лотерея")]
        BINGO_LOTTERY,

        [Description("Числовая лотерея")]
        NUMBER_LOTTERY,

        [Description("Моментальная лотерея")]
        INSTANTLY_LOTTERY
    }
}
