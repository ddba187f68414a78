/*
 * Runs cashier scripts through a disposable Terminal and checks three things: the operator stub's
 * registrations and ticket states, the cheques and messages in the output, and the plug-in's
 * lotteryCache.json. The scripts are built from the Scripts constants plus commands such as pay,
 * delete-lines, delete-printed, refund and delete-order. PaymentTests follows whole orders through
 * payment, deletion and refund. PaymentRuleTests covers a refused registration, the bingo grid
 * layout and retried cancellations. A script line such as @sold is paired by name with an action
 * given to Run, so a test can change the operator between two cashier steps.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static VelvoLia.Tests.Scripts;

namespace VelvoLia.Tests
{
    /// <summary>Jobs 12 and 13: registration and cheques on payment; cancellation on deletion and refund.</summary>
    public class PaymentTests
    {
        [Fact]
        public void PayingRegistersEachLotteryLineOnceAndPrintsCheques()
        {
            using (var terminal = new Terminal())
            {
                // Six lottery lines go into one order: bingo coupon, paper ticket and e-ticket, a
                // typed numeric ticket, a numeric coupon and an instant sale. The order is then
                // paid twice, so the second pay tests that already registered lines are not
                // registered again.
                var output = terminal.Run("new\n" + BingoCoupon + BingoPaperTicket + BingoETicket + NumericTyped + NumericCoupon + InstantSale + "pay\npay\nquit");

                // Six registrations for six lines: the second pay added none.
                Assert.Equal(6, terminal.Operator.Registrations.Count);
                // Only the lines that have a fixed number are checked for the sold state. The
                // typed numeric ticket has no number in the script.
                Assert.All(new[] { "1010102000001", "1010103000001", "1010101000001", "3030303000001" },
                    number => Assert.Equal("sold", terminal.Operator.Tickets.Single(x => x.Number == number).State));
                Assert.Equal(5, Regex.Matches(output, @"\[print\]").Count);
                // Cheque text for the bingo e-ticket 1010101000001, down to the start of the draw
                // date.
                Assert.Contains("№1010101000001\nДействительно для тиража номер: 0150\nДата и время тиража: ", output);
                // The typed numeric ticket: main numbers 1 to 5 and additional number 3, as in
                // NumericTyped.
                Assert.Contains("Основные числа\n1, 2, 3, 4, 5\nДополнительные числа\n3\n", output);
                // No script types this combination, so it comes from outside the cashier's input.
                Assert.Contains("Основные числа\n3, 7, 12, 25, 33\nДополнительные числа\n2\n", output);
                // The second pay gives one "registered earlier" message for each of the six lines.
                Assert.Equal(6, Regex.Matches(output, "Lottery was registered earlier").Count);
                // After payment the cache keeps the operator's registration answer.
                Assert.Contains("\"registerResponse\"", terminal.Data("lotteryCache.json"));
            }
        }

        [Fact]
        public void DeletingAndRefundingCancelsAtTheOperatorAndDropsTheCache()
        {
            using (var terminal = new Terminal())
            {
                // Order 1: an e-ticket deleted before printing; a paper ticket and an e-ticket paid,
                // the paper ticket deleted as printed, then the order refunded. Order 2: deleted whole.
                var output = terminal.Run("new\n" + BingoETicket + "delete-lines 1\n" + BingoPaperTicket + BingoETicket +
                    "pay\ndelete-printed 2\nrefund\nnew\n" + BingoETicket + "delete-order\nquit");

                // Only the paper ticket and the e-ticket that were paid in order 1 reach
                // registration. Each of them is cancelled, one by delete-printed and the other by
                // refund.
                Assert.Equal(2, terminal.Operator.Registrations.Count);
                Assert.All(terminal.Operator.Registrations, x => Assert.True(x.Cancelled));
                // Every bingo ticket ends free, including the e-ticket of order 2, which was
                // deleted before payment.
                Assert.All(terminal.Operator.Tickets.Where(x => x.Kind.StartsWith("bingo")), x => Assert.Equal("free", x.State));
                // Three reservation releases, one for each of the three BingoETicket steps in the
                // script.
                Assert.Equal(3, Regex.Matches(output, "Reservation canceled successfully").Count);
                // Deleting and refunding removes the lines' lottery data from the cache.
                Assert.DoesNotContain("lotteryInfo", terminal.Data("lotteryCache.json"));
            }
        }
    }

    /// <summary>The branches registration and cancellation rest on.</summary>
    public class PaymentRuleTests
    {
        [Fact]
        public void RefusedRegistrationPrintsAnErrorChequeAndIsNotSentAgain()
        {
            using (var terminal = new Terminal())
            {
                // Between adding the paper ticket and paying, the @sold action marks that ticket
                // sold at the operator, so registration is refused.
                var output = terminal.Run("new\n" + BingoPaperTicket + "@sold\npay\npay\nquit",
                    ("sold", () => terminal.Operator.Tickets.Single(x => x.Number == "1010103000001").State = "sold"));

                Assert.Contains("[error message] VelvoLiaPlugin: Не удалось зарегистрировать 1010103000001 билет. Произведите возврат оплаты.\nTicket 1010103000001 is sold", output);
                Assert.Contains("ОШИБКА\n--------------------------------\n\nЗаказ №1 закрыт ", output);
                Assert.Contains("Билет №1010103000001\nне зарегистрирован.\n\nTicket 1010103000001 is sold\n\nПроизведите возврат средств по билету.", output);
                // Despite the two pays, the registration request appears only once: the refused
                // line is not sent again.
                Assert.Single(Regex.Matches(output, "registerBingoTicket"));
                // The refusal is kept in the cache through the isRegisterResponseError flag.
                Assert.Contains("\"isRegisterResponseError\": true", terminal.Data("lotteryCache.json"));
                Assert.Empty(terminal.Operator.Registrations);
            }
        }

        [Fact]
        public void BingoGridWithBlankCellsIsPrintedInColumns()
        {
            using (var terminal = new Terminal())
            {
                // Each cell prints as a two-digit, zero-padded number followed by two spaces. A
                // zero prints as four spaces. Tracing the first row [0,12,0,0,45,52,68,72,0] gives
                // "    " + "12  " + 8 spaces + "45  52  68  72  " + "    ".
                var output = terminal.Run("new\n" + BingoETicket + "pay\nquit");

                // 1010101000001: [0,12,0,0,45,52,68,72,0 | 2,16,22,0,46,0,0,0,83 | 3,0,30,0,49,0,70,0,86]
                Assert.Contains("Игровая(ые) комбинация(ии)\n" +
                                "    12          45  52  68  72      \n" +
                                "02  16  22      46              83  \n" +
                                "03      30      49      70      86  \n" +
                                "--------------------------------", output);
            }

            // A grid whose last row is only partly filled, in the confirmation and on the cheque.
            using (var terminal = new Terminal())
            {
                var config = Path.Combine(terminal.PluginDirectory, "lotteryConfig.json");
                // The plug-in's own lotteryConfig.json is edited before the run, so that the same
                // ticket is laid out with the grid "5x6" instead of "9x3".
                File.WriteAllText(config, File.ReadAllText(config).Replace("9x3", "5x6"));
                var output = terminal.Run("new\n" + BingoETicket + "pay\nquit");

                Assert.Contains("      12              45  \n52  68  72        02  \n", output);
                // In rows of five, the 27 cells leave a last row of two: 0 and 86. That row prints
                // as "    86  ", just above the separator. The row before it, 30,0,49,0,70, prints
                // as "30      49      70  ".
                Assert.Contains("30      49      70  \n    86  \n--------------------------------", output);
            }
        }

        [Fact]
        public void FailedCancellationIsRetried()
        {
            using (var terminal = new Terminal())
            {
                // @down disposes the operator stub so that the dereservation fails. @up restarts
                // it before the cashier answers "y" to the retry question.
                var output = terminal.Run("new\n" + BingoETicket + "@down\ndelete-lines 1\n@up\ny\nquit",
                    ("down", () => terminal.Operator.Dispose()), ("up", terminal.RestartOperator));

                Assert.Contains("Не удалось отменить резерв с билета.", output);
                Assert.Contains("Повторить попытку?", output);
                Assert.Contains("Reservation canceled successfully", output);
                Assert.Equal("free", terminal.Operator.Tickets.Single(x => x.Number == "1010101000001").State);
            }

            // A refund whose deregistration succeeds and whose dereservation is refused once: the
            // retry releases the reservation without deregistering again.
            using (var terminal = new Terminal())
            {
                // The ticket is taken before the run so that its phone can be changed from the
                // actions.
                var ticket = terminal.Operator.Tickets.Single(x => x.Number == "1010101000001");
                // While the phone at the operator differs from the one the ticket was reserved
                // with, the dereservation is refused. Restoring the phone before "y" lets the
                // retry go through.
                var output = terminal.Run("new\n" + BingoETicket + "pay\n@other\nrefund\n@back\ny\nquit",
                    ("other", () => ticket.Phone = "70000000000"), ("back", () => ticket.Phone = "79161234567"));

                // The registration is cancelled once: the retry only releases the reservation.
                Assert.Single(Regex.Matches(output, "Registration canceled successfully"));
                Assert.Contains("Reservation canceled successfully", output);
                Assert.Equal("free", ticket.State);
            }
        }
    }
}
