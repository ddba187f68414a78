using System.ComponentModel;

namespace LormeDor.Front.VelvoLia.Models.DTOs.Common
{
    /// <summary>
    /// Ticket and coupon formats; the Description attributes hold the display text.
    /// </summary>
    public enum LottaryLogicCode
    {
        /// <summary>
        /// First member, so it is the default value of this enum and stands for no format chosen.
        /// </summary>
        NONE,

        /// <summary>
        /// Електронски билет
        /// </summary>
        [Description("Электронный билет")]
        ETicket,

        /// <summary>
        /// Купон
        /// </summary>
        [Description("Купон")]
        Coupon,

        /// <summary>
        /// Типографски билет
        /// </summary>
        [Description("Типографический билет")]
        Ticket,

        /// <summary>
        /// Пакет купона
        /// </summary>
        [Description("Пачка купонов")]
        CouponsPack,

        /// <summary>
        /// Пакет билета
        /// </summary>
        [Description("Пачка билетов")]
        TicketsPack,

        /// <summary>
        /// Коjница купона
        /// </summary>
        [Description("Коробка купонов")]
        CouponsBox,

        /// <summary>
        /// Коjница билета
        /// </summary>
        [Description("Коробка билетов")]
        TicketsBox,

        /// <summary>
        /// Блок билета
        /// </summary>
        [Description("Блок билетов")]
        TicketsBlock
    }
}
