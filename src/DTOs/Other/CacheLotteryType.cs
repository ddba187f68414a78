/*
 * Names lottery product kinds, valued from zero in declaration order.
 */
namespace LormeDor.Front.VelvoLia.Models.DTOs.Other
{
    public enum CacheLotteryType
    {
        Bingo_Coupon,
        Bingo_Tiket,
        Numeric_Combination,
        Numeric_Coupon,
        Instant_Ticket
    }
}
