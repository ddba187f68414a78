/*
 * Builds receipt documents for lottery sales and prints them on the front's receipt cheque
 * printer. It covers three cases: a confirmation for an accepted ticket, an error slip asking
 * staff to refund an unregistered ticket, and the result of an instant-lottery check. Each method
 * first looks up the printer and stops with a notification when there is none. It then assembles
 * an XElement "doc" from the front's print markup (center, f1, f2, line, np, split, barcode) and
 * passes it to PluginContext.Operations.Print. Draw numbers print as a comma list, as main and
 * additional sections, or as a grid set by the matching bingo lottery's print template in
 * VelvoLiaPlugin.LotterysConfig. Exceptions are logged with the document built so far and not
 * rethrown.
 */
using LormeDor.Front.VelvoLia.Models.ApiClients;
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.Bingo;
using LormeDor.Front.VelvoLia.Models.DTOs.Common;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LormeDor.Front.VelvoLia.Models
{
    public class PrintHelper
    {
        /// <summary>
        /// A null or empty numbers list skips the combination section entirely. A null addNumbers
        /// chooses between the bingo grid and a plain list. A non-null addNumbers prints separate
        /// main and additional sections, and the additional one appears only when that list has
        /// items.
        /// </summary>
        public static void PrintLotteryCheque(string productCode, string productName, string ticketNumber, string drowNumber, string drawDate, List<int> numbers, List<int> addNumbers, decimal ticketPrice, string phone)
        {
            var doc = new XElement("doc");
            try
            {                
                // With no printer the method ends after a user notification and a warning, and
                // nothing is printed.
                var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
                if (printer == null)
                {
                    PluginContext.Operations.AddNotificationMessage("Ошибка печати квитанции, принтер не найден.", "Lottery plugin");
                    PluginContext.Log.Warn("Cheque printing error, printer not found");
                    return;
                }

                // One np element serves every blank line, because LINQ to XML adds a copy when the
                // element already has a parent.
                var newline = new XElement("np");

                doc.Add(new XElement("center", new XElement("f1", "Лотерея")));
                doc.Add(new XElement("center", "Уведомление о приеме лотерейной ставки"));
                doc.Add(new XElement("center", "и регистрации электронного билета"));
                doc.Add(new XElement("center", $"№{ticketNumber}"));
                doc.Add(new XElement("center", $"Действительно для тиража номер: {drowNumber}"));
                doc.Add(new XElement("center", $"Дата и время тиража: {drawDate}"));
                doc.Add(new XElement("center", $"Информация по розыгрышам на"));
                doc.Add(new XElement("center", $"www.velvolia.ru"));
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(new XElement("center", new XElement("f2", productName ?? "")));
                if (numbers != null && numbers.Count > 0)
                {
                    doc.Add(new XElement("center", new XElement("f1", "Игровая(ые) комбинация(ии)")));
                    if (addNumbers == null)
                    {
                        // The grid is used only when a bingo lottery with this product code has a
                        // print template whose Grid contains 'x'; otherwise the numbers go on one
                        // line, e.g. "3, 17, 42".
                        var bingoTemplate = VelvoLiaPlugin.LotterysConfig.BingoLotterys.FirstOrDefault(x => x.ProductCode == productCode);
                        if(bingoTemplate == null || bingoTemplate.PrintTemplate == null || !bingoTemplate.PrintTemplate.Grid.Contains("x"))
                        {
                            doc.Add(new XElement("center", new XElement("f2", string.Join(", ", numbers.ToArray()) ?? "")));
                        }
                        else
                        {
                            // Grid has the form "columnsxrows", e.g. "5x3" gives 5 columns and 3
                            // rows; a part that isn't an integer makes int.Parse throw, and the
                            // outer catch logs it with nothing printed.
                            var templateNumbers = bingoTemplate.PrintTemplate.Grid.Split('x');
                            var columnsCount = int.Parse(templateNumbers[0]);
                            var rowsCount = int.Parse(templateNumbers[1]);

                            // count, start and the loop index i advance together, so
                            // numbers[count] is numbers[i]; each pass of the do loop prints one
                            // row with the numbers from (row-1)*columns up to row*columns.
                            int lCount = 0, count = 0;
                            int start = count;
                            do
                            {
                                lCount++;
                                string lineValue = String.Empty;
                                // Rows stop at rowsCount, so at most columns × rows numbers
                                // appear: with 5x3 and 17 numbers the fourth pass breaks and the
                                // last two numbers are not printed.
                                if (lCount > rowsCount) break;
                                for (int i = start; i < lCount * columnsCount && i < numbers.Count; i++)
                                {
                                    var num = numbers[count].ToString();
                                    // A 0 prints as four spaces, the width of a two-digit cell
                                    // plus its two-space gap, so an empty cell keeps the columns
                                    // aligned.
                                    if (num == "0")
                                    {
                                        lineValue += "    ";
                                        start++;
                                        count++;
                                    }
                                    else
                                    {
                                        // The int 0 plus the string gives "0" + num, so 7 prints
                                        // as "07  " and 42 as "42  ".
                                        lineValue += (num.Length == 1 ? 0 + num : num) + "  ";
                                        start++;
                                        count++;
                                    }
                                }
                                doc.Add(new XElement("center", new XElement("f2", lineValue ?? "")));
                            }
                            while (lCount * columnsCount < numbers.Count);
                        }
                    }
                    else
                    {
                        doc.Add(new XElement("center", "Основные числа"));
                        doc.Add(new XElement("center", new XElement("f2", string.Join(", ", numbers.ToArray()) ?? "")));

                        if (addNumbers.Count > 0)
                        {
                            doc.Add(new XElement("center", "Дополнительные числа"));
                            doc.Add(new XElement("center", new XElement("f2", string.Join("  ", addNumbers.ToArray()) ?? "")));
                        }
                    }
                }
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                // The price uses the current culture's format with any comma turned into a dot,
                // e.g. 150,50 prints as "ИТОГО: 150.50 руб".
                doc.Add(new XElement("center", new XElement("f2", "ИТОГО: " + ticketPrice.ToString().Replace(',', '.') + " руб")));
                doc.Add(new XElement("center", "Номер телефона:"));
                doc.Add(new XElement("center", new XElement("f2", phone ?? "")));
                doc.Add(newline);
                // The ticket number is printed again as a barcode under the phone number.
                doc.Add(new XElement("barcode", ticketNumber ?? ""));
                doc.Add(newline);
                PluginContext.Operations.Print(printer, doc);
                PluginContext.Log.Info($"Lottery cheque successfully printed!");
            }
            catch(Exception ex)
            {
                // The serialized doc holds only the elements added before the failure.
                PluginContext.Log.Error("Error printing check for payment info: " + JsonConvert.SerializeObject(doc), ex);
            }
        }

        /// <summary>
        /// Prints a refund slip for an order whose ticket wasn't registered. Without ticketNumber
        /// it shows the ticket type and the chosen numbers, in the same layouts as
        /// PrintLotteryCheque; with one it names the ticket number instead.
        /// </summary>
        public static void PrintErrorCheque(int orderNumber, string ticketNumber, string ticketType, string productCode = "", List<int> numbers = null, List<int> addNumbers = null, string errorString = "")
        {
            var doc = new XElement("doc");
            try
            {
                // A caller-supplied errorString wins; otherwise VelvoLiaApiClient.LastRequestError
                // is used, and when it contains ':' only the text between the first and second
                // colon is kept, e.g. "E42: Sale closed" gives " Sale closed".
                if (String.IsNullOrEmpty(errorString) && !String.IsNullOrEmpty(VelvoLiaApiClient.LastRequestError))
                {
                    if (VelvoLiaApiClient.LastRequestError.Contains(":"))
                    {
                        errorString = VelvoLiaApiClient.LastRequestError.Split(':')[1];
                    }
                    else
                    {
                        errorString = VelvoLiaApiClient.LastRequestError;
                    }
                }

                var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
                if (printer == null)
                {
                    PluginContext.Operations.AddNotificationMessage("Ошибка печати квитанции, принтер не найден.", "Lottery plugin");
                    PluginContext.Log.Warn("Cheque printing error, printer not found");
                    return;
                }

                var newline = new XElement("np");

                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(new XElement("center", new XElement("f2", "ОШИБКА")));
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(newline);
                // The closing time printed is the moment of printing, in dd.MM.yyyy HH:mm form.
                doc.Add(new XElement("center", string.Format("Заказ №{0} закрыт {1}", orderNumber, DateTime.Now.ToString("dd.MM.yyyy HH:mm"))));
                doc.Add(newline);
                if (string.IsNullOrEmpty(ticketNumber))
                {
                    doc.Add(new XElement("split", new XElement("center", "Билет не зарегистрирован.")));
                    doc.Add(new XElement("split", new XElement("center", ticketType ?? "")));
                    if (numbers != null && numbers.Count > 0)
                    {
                        if (addNumbers == null)
                        {
                            // Same template rule and row loop as in PrintLotteryCheque; with the
                            // default empty productCode a template is found only for a lottery
                            // whose code is also empty.
                            var bingoTempate = VelvoLiaPlugin.LotterysConfig.BingoLotterys.FirstOrDefault(x => x.ProductCode == productCode);
                            if (bingoTempate == null || bingoTempate.PrintTemplate == null || !bingoTempate.PrintTemplate.Grid.Contains("x"))
                            {
                                doc.Add(new XElement("center", new XElement("f2", string.Join(", ", numbers.ToArray()) ?? "")));
                            }
                            else
                            {
                                var templateNumbers = bingoTempate.PrintTemplate.Grid.Split('x');
                                var columnsCount = int.Parse(templateNumbers[0]);
                                var rowsCount = int.Parse(templateNumbers[1]);

                                int lCount = 0, count = 0;
                                int start = count;
                                do
                                {
                                    lCount++;
                                    string lineValue = String.Empty;
                                    if (lCount > rowsCount) break;
                                    for (int i = start; i < lCount * columnsCount && i < numbers.Count; i++)
                                    {
                                        var num = numbers[count].ToString();
                                        if(num == "0")
                                        {
                                            lineValue += "    ";
                                            start++;
                                            count++;
                                        }
                                        else
                                        {
                                            lineValue += (num.Length == 1 ? 0 + num : num) + "  ";
                                            start++;
                                            count++;
                                        }                                        
                                    } 
                                    doc.Add(new XElement("center", new XElement("f2", lineValue ?? "")));
                                }
                                while (lCount * columnsCount < numbers.Count);
                            }
                        }
                        else
                        {
                            doc.Add(new XElement("center", "Основные числа"));
                            doc.Add(new XElement("center", new XElement("f2", string.Join(", ", numbers.ToArray()) ?? "")));

                            if (addNumbers.Count > 0)
                            {
                                doc.Add(new XElement("center", "Дополнительные числа"));
                                doc.Add(new XElement("center", new XElement("f2", string.Join("  ", addNumbers.ToArray()) ?? "")));
                            }
                        }
                    }
                }
                else
                {
                    doc.Add(new XElement("split", new XElement("center", "Билет №" + ticketNumber)));
                    doc.Add(new XElement("split", new XElement("center", "не зарегистрирован.")));
                }
                doc.Add(newline);
                // errorString is still empty when neither the caller nor the last request supplied
                // a message, and an empty centred line is printed then.
                doc.Add(new XElement("split", new XElement("center", errorString ?? "")));
                doc.Add(newline);
                doc.Add(new XElement("f2", new XElement("center", "Произведите возврат средств по билету.")));
                PluginContext.Operations.Print(printer, doc);
                PluginContext.Log.Info($"Error cheque successfully printed!");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error printing check for payment info: " + JsonConvert.SerializeObject(doc), ex);
            }
        }

        /// <summary>
        /// Prints the outcome of checking an instant-lottery ticket; isPayed lets the caller mark a
        /// winning ticket as already paid even when the server's PayStatus doesn't say so.
        /// </summary>
        public static void PrintInstantLotteryCheque(ProductInfoBase selectedProduct, VerifyInstantTicketWinResponse winResponse, bool isPayed)
        {
            var doc = new XElement("doc");
            try
            {                
                var printer = PluginContext.Operations.TryGetReceiptChequePrinter(false);
                if (printer == null)
                {
                    PluginContext.Operations.AddNotificationMessage("Ошибка печати квитанции, принтер не найден.", "Lottery plugin");
                    PluginContext.Log.Warn("Cheque printing error, printer not found");
                    return;
                }
                var newline = new XElement("np");
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(new XElement("center", new XElement("f1", "Лотерея:" + selectedProduct.ProductName)));
                doc.Add(new XElement("center", "Результат моментальной лотереи"));                
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(newline);
                doc.Add(new XElement("center", "№" + winResponse.TicketNumber));
                // Status text is chosen in this order: PayStatus "PAYED" gives already paid;
                // otherwise isPayed with TicketStatus "WIN" gives already paid; otherwise
                // "NOT_PAYED" gives not paid; any other PayStatus is printed as received.
                doc.Add(new XElement("split", new XElement("center", "Статус выплаты: " + (winResponse.PayStatus == "PAYED"
                                                                                                ? "Приз уже выплачен ранее"
                                                                                                : isPayed && winResponse.TicketStatus == "WIN" 
                                                                                                    ? "Приз уже выплачен ранее" 
                                                                                                    :  winResponse.PayStatus == "NOT_PAYED"
                                                                                                        ? "Выплата приза не производилась"
                                                                                                        : winResponse.PayStatus))));
                // Any TicketStatus other than "WIN", including null, prints as not winning.
                doc.Add(new XElement("center", "Статус билета: " + (winResponse.TicketStatus == "WIN" ? "Выигрышный" : "Не выигрышный")));
                // TicketPrize is printed as its own ToString gives it, without the comma-to-dot
                // change used for the price in PrintLotteryCheque.
                doc.Add(new XElement("center", $"Сумма выигрыша: {winResponse.TicketPrize}"));
                doc.Add(newline);
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(new XElement("center", "www.velvolia.ru"));
                doc.Add(new XElement("line", new XAttribute("symbols", "-")));
                doc.Add(newline);
                PluginContext.Operations.Print(printer, doc);
                PluginContext.Log.Info($"Lottery cheque successfully printed!");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Error printing check for payment info: " + JsonConvert.SerializeObject(doc), ex);
            }
        }
    }
}
