/*
 * Types cashier scripts into a disposable Terminal, then checks the order lines in the output, the
 * plug-in's lotteryCache.json or instantlyLotteryCache.json, and ticket states at the operator
 * stub. After "button Лотерея", the first answer picks the lottery and the second the kind. For
 * example, "0\n0" gives a bingo coupon, "1\n1" a typed numeric e-ticket and "2\n1" an instant
 * check. SaleTests walks each sale, the instant check and the payout to its result. SaleRuleTests
 * covers re-asked mistakes, cancelled dialogs, wrong ticket types, duplicates and refused payouts.
 */
using System.Linq;
using Xunit;
using static VelvoLia.Tests.Scripts;

namespace VelvoLia.Tests
{
    /// <summary>Jobs 3 to 11: each sale flow as a cashier drives it, and what the cashier and the operator end with.</summary>
    public class SaleTests
    {
        [Fact]
        public void BingoCouponIsAddedAtTheOperatorsPrice()
        {
            using (var terminal = new Terminal())
            {
                // "new" opens order №1, which the lottery button then fills.
                var output = terminal.Run("new\n" + BingoCoupon + "quit");

                Assert.Contains("[line added] order №1: Бинго 90 100.00", output);
                var cache = terminal.Data("lotteryCache.json");
                Assert.Contains("\"couponNumber\": \"1010102000001\"", cache);
                // The phone is stored without its plus sign: the typed "+79161234567" becomes
                // "79161234567".
                Assert.Contains("\"phone\": \"79161234567\"", cache);
                // Adding a coupon leaves the ticket free at the operator; only payment changes
                // that (see PaymentTests).
                Assert.Equal("free", terminal.Operator.Tickets.Single(x => x.Number == "1010102000001").State);
            }
        }

        [Fact]
        public void BingoPaperTicketIsAdded()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("new\n" + BingoPaperTicket + "quit");

                Assert.Contains("[line added] order №1: Бинго 90 100.00", output);
                Assert.Contains("\"ticketNumber\": \"1010103000001\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void BingoETicketIsPickedByFavouriteNumbersAndReserved()
        {
            using (var terminal = new Terminal())
            {
                // First page, "Показать другие", then favourite number 5 (cancel, keep), the first
                // ticket holding it, confirmed.
                var output = terminal.Run("new\nbutton Лотерея\n0\n2\n0\n12\n13\n5\n\nn\n0\ny\n" + Phone + "\nquit");

                Assert.Contains("  0) 1010101000013", output);
                // The favourite number 5 is typed after the list is opened. The first ticket
                // holding it is 1010101000004, which the cashier is asked to confirm.
                Assert.Contains("Выбрать билет №1010101000004?", output);
                Assert.Contains("[line added] order №1: Бинго 90 100.00", output);
                var ticket = terminal.Operator.Tickets.Single(x => x.Number == "1010101000004");
                // Unlike a coupon, an e-ticket is reserved at the operator, under the phone
                // without its plus sign.
                Assert.Equal("reserved", ticket.State);
                Assert.Equal("79161234567", ticket.Phone);
                Assert.Contains("\"reserveTicketResponse\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void NumericCouponIsAdded()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("new\n" + NumericCoupon + "quit");

                // A five-number coupon costs 80.00.
                Assert.Contains("[line added] order №1: Числовая 5 из 36 80.00", output);
                Assert.Contains("\"couponNumber\": \"2020202000001\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void NumericETicketTypedIsPricedByTheOperator()
        {
            using (var terminal = new Terminal())
            {
                // Six main numbers, the last one deleted and typed again, then one additional number.
                var output = terminal.Run("new\nbutton Лотерея\n1\n1\n0\nn\n1\n2\n3\n4\n5\n6\n\ny\n9\n\nn\n3\n\nn\ny\n" + Phone + "\nquit");

                Assert.Contains("Удалить последнее введенное число - 6?", output);
                // Six main numbers are priced at 480, against 80.00 for five numbers in the other
                // tests.
                Assert.Contains("Будущая стоимость билета: 480", output);
                // After the 6 is deleted and a 9 typed, the chosen numbers are 1 to 5 and 9.
                Assert.Contains("[popup] Выбранные числа: 1, 2, 3, 4, 5, 9", output);
                Assert.Contains("Стоимость билета составит ¤480.00.", output);
                Assert.Contains("[line added] order №1: Числовая 5 из 36 480.00", output);
            }
        }

        [Fact]
        public void InstantTicketIsSold()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("new\n" + InstantSale + "quit");

                // An instant ticket costs 50.00 and needs no phone in the script.
                Assert.Contains("[line added] order №1: Моментальная удача 50.00", output);
                Assert.Contains("\"ticketNumber\": \"3030303000001\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void InstantTicketCheckPrintsTheResultAndCachesIt()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("new\n" + InstantCheck("3030303000011", "4711") + "quit");

                Assert.Contains("[print]\n--------------------------------\nЛотерея:Моментальная удача\nРезультат моментальной лотереи", output);
                // Ticket 3030303000011, checked with code 4711, is a winning ticket worth 500 that
                // has not been paid out.
                Assert.Contains("№3030303000011\nСтатус выплаты: Выплата приза не производилась\nСтатус билета: Выигрышный\nСумма выигрыша: 500", output);
                Assert.Contains("Билет ВЫИГРЫШНЫЙ!!!\nНеобходимо произвести выплату 500", output);
                // The checked ticket goes to the separate instant cache, under its number.
                Assert.Contains("\"3030303000011\"", terminal.Data("instantlyLotteryCache.json"));
            }
        }

        [Fact]
        public void PayoutIsRegisteredForACheckedWinningTicket()
        {
            using (var terminal = new Terminal())
            {
                // The script opens no order with "new" before the check and the payout.
                var output = terminal.Run(InstantCheck("3030303000011", "4711") + Payout("3030303000011") + "quit");

                Assert.Contains("Выигрыш по билету 3030303000011 успешно зарегистрирован.", output);
                Assert.True(terminal.Operator.Tickets.Single(x => x.Number == "3030303000011").Paid);
            }
        }

        [Fact]
        public void SlidTracksAreRoutedByTheirSeventhDigit()
        {
            using (var terminal = new Terminal())
            {
                // Three slides are taken: coupon 1010102000001, paper ticket 1010103000002, which
                // reuses the phone after "y", and instant ticket 3030301000001. "12345" and
                // "10101020000AB" are refused.
                var output = terminal.Run("new\nslide 1010102000001\n" + Phone + "\nslide 1010103000002\ny\nslide 3030301000001\nslide 12345\nslide 10101020000AB\nshow\nquit");

                Assert.Equal(3, output.Split('\n').Count(x => x == "[slide taken] True"));
                Assert.Equal(2, output.Split('\n').Count(x => x == "[slide taken] False"));
                // The second bingo slide offers the phone typed for the first.
                Assert.Contains("Использовать ранее введенный номер телефона 79161234567?", output);
                Assert.Contains("[order] №1 New, 3 line(s)", output);
                var cache = terminal.Data("lotteryCache.json");
                Assert.Contains("\"couponNumber\": \"1010102000001\"", cache);
                Assert.Contains("\"ticketNumber\": \"1010103000002\"", cache);
                Assert.Contains("\"ticketNumber\": \"3030301000001\"", cache);
            }
        }
    }

    /// <summary>The rules the sale flows rest on: mistakes asked again, cancels, wrong codes, duplicates, payout refusals.</summary>
    public class SaleRuleTests
    {
        [Fact]
        public void HarmlessMistakesAreAskedAgain()
        {
            using (var terminal = new Terminal())
            {
                // A phone without +79, then a main number out of range and one repeated.
                var output = terminal.Run("new\nbutton Лотерея\n0\n0\n1010102000001\n89161234567\n" + Phone +
                    "\nbutton Лотерея\n1\n1\n0\nn\n37\n1\n1\n2\n3\n4\n5\n\nn\n3\n\nn\ny\n" + Phone + "\nquit");

                Assert.Contains("Номер телефона указан некорректно, должен начинаться с +79...", output);
                Assert.Contains("Число должно быть в диапазоне от 1 до 36.", output);
                Assert.Contains("Число уже добавлено в массив.", output);
                Assert.Contains("[line added] order №1: Бинго 90 100.00", output);
                Assert.Contains("[line added] order №1: Числовая 5 из 36 80.00", output);
                // The trailing quote checks that the refused phone was never stored as a JSON
                // value.
                Assert.DoesNotContain("89161234567\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void CancelledDialogsEndTheFlowWithNoLine()
        {
            using (var terminal = new Terminal())
            {
                // Phone cancelled for a coupon, then for an e-ticket: the menu opens again and is closed.
                var output = terminal.Run("new\nbutton Лотерея\n0\n0\n1010102000001\n\n\nbutton Лотерея\n0\n2\n0\n0\ny\n\n\nshow\nquit");

                Assert.DoesNotContain("[line added]", output);
                Assert.Contains("[order] №1 New, 0 line(s)", output);
                // Cancelling the phone after an e-ticket was picked leaves no ticket reserved.
                Assert.All(terminal.Operator.Tickets, x => Assert.NotEqual("reserved", x.State));
            }
        }

        [Fact]
        public void WrongSeventhDigitsAndDuplicatesAreRefused()
        {
            using (var terminal = new Terminal())
            {
                // A paper-ticket number is scanned where a coupon was chosen, then the same coupon
                // is added twice. Then slides with seventh digits 7 and 9 follow.
                var output = terminal.Run("new\nbutton Лотерея\n0\n0\n1010103000001\n\n" + BingoCoupon + BingoCoupon +
                    "\nslide 1010107000001\nslide 1010109000001\nshow\nquit");

                Assert.Contains("[error message] VelvoLiaPlugin: Тип билета должен быть \"Купон\", вы сканируете \"Типографический билет\".", output);
                Assert.Contains("Купон уже добавлен в заказ", output);
                Assert.Contains("[error message] VelvoLiaPlugin: Тип билета \"Коробка билетов\" не предназначен для сканирования.", output);
                Assert.Contains("[error message] VelvoLiaPlugin: Не найден тип билета по логическому коду 9", output);
                // Only the first BingoCoupon line stays in the order.
                Assert.Contains("[order] №1 New, 1 line(s)", output);
            }
        }

        [Fact]
        public void NumericNumbersCanBeGenerated()
        {
            using (var terminal = new Terminal())
            {
                // The first "y" takes generated numbers instead of typed ones.
                var output = terminal.Run("new\nbutton Лотерея\n1\n1\n0\ny\ny\n" + Phone + "\nquit");

                // Substring(30) skips the 30-character prefix "[popup] Сгенерированны числа: ".
                // The rest is split on commas, and int.Parse accepts the spaces left around each
                // number.
                var generated = output.Split('\n').Single(x => x.StartsWith("[popup] Сгенерированны числа: ")).Substring(30).Split(',').Select(int.Parse).ToList();
                // Five distinct numbers, each within 1 to 36.
                Assert.Equal(5, generated.Distinct().Count(x => x >= 1 && x <= 36));
                Assert.Contains("[line added] order №1: Числовая 5 из 36 80.00", output);
            }
        }

        [Fact]
        public void PayoutsAreRefusedForUnknownLosingPaidAndOverLimitTickets()
        {
            using (var terminal = new Terminal())
            {
                // Ticket 099 is never checked, 013 is a losing ticket, and 014 was already paid
                // and is entered as "barcode ...". Ticket 012 exceeds the prize limit. Ticket 011
                // is paid once and then tried again.
                var output = terminal.Run(Payout("3030303000099") +
                    InstantCheck("3030303000013", "4713") + Payout("3030303000013") +
                    InstantCheck("3030303000014", "4714") + Payout("barcode 3030303000014") +
                    InstantCheck("3030303000012", "4712") + Payout("3030303000012") +
                    InstantCheck("3030303000011", "4711") + Payout("3030303000011") + Payout("3030303000011") + "quit");

                Assert.Contains("Не удалось найти билет по номеру 3030303000099.", output);
                Assert.Contains("Регистрация выиграша по билету 3030303000013 невозможна.\n !!!Билет не является выигрышным!!!", output);
                Assert.Contains("Регистрация выиграша по билету 3030303000014 уже была произведена ранее.", output);
                // The over-limit ticket, 3030303000012, shows its 5000 prize and is refused.
                Assert.Contains("Сумма приза составляет 5000", output);
                Assert.Contains("Регистрация выиграша по билету 3030303000011 уже была произведена ранее.", output);
                // The over-limit ticket stays unpaid at the operator.
                Assert.False(terminal.Operator.Tickets.Single(x => x.Number == "3030303000012").Paid);
                // One payout succeeds in the whole script: the first one for 3030303000011.
                Assert.Single(output.Split('\n'), x => x.Contains("успешно зарегистрирован"));
            }
        }
    }
}
