/*
 * Starts the plug-in inside a Terminal, with an optional sale place or back-office seed, and
 * checks what start-up leaves behind. It checks the sale-place check and its error, and the
 * lottery folder and products synced into the back-office stub. It also checks the buttons added
 * and removed, the caches emptied when the cash session closes, and the state after dispose. The
 * last test calls the API client directly through Host.Invoke, with DrawInfoProbe running where
 * the plug-in's settings are read.
 */
using FrontHost;
using LormeDor.Front.VelvoLia.Models.ApiClients;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace VelvoLia.Tests
{
    /// <summary>Jobs 1, 2, 14, 15 and 16: start, re-check, cash session closing, dispose, draw details.</summary>
    public class PluginStartTests
    {
        /// <summary>
        /// Name of the back-office folder that the plug-in's lottery products go into.
        /// </summary>
        private const string Folder = "Национальная лотерея";
        /// <summary>
        /// Presses the plug-ins menu button that repeats the sale-place check.
        /// </summary>
        private const string Recheck = "menu Лотерея: Проверить точку продаж";

        /// <summary>
        /// Regex.Escape makes brackets such as "[button added]" match literally.
        /// </summary>
        private static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void RefusedSalePlaceShowsTheErrorAndStartsNothingElse()
        {
            // A sale place given to the Terminal; the expected error quotes it back.
            using (var terminal = new Terminal(salePlace: "SP-7702"))
            {
                var output = terminal.Run("quit");

                Assert.Contains("[error message] VelvoLiaPlugin: Работа с национальной лотереей приостановлена.\nНе удается найти точку продаж (SP-7702) или она неактивна.", output);
                // Only the re-check button is added, so a later check can start the rest.
                Assert.Equal(1, Count(output, "[button added]"));
                Assert.Contains("[button added] plug-ins menu: Лотерея: Проверить точку продаж", output);
                // The only group left undeleted is "Напитки", so no lottery folder was created.
                Assert.DoesNotContain(terminal.BackOffice.Groups, x => x.Name != "Напитки" && !x.Deleted);
            }
        }

        [Fact]
        public void StartRenamesTheDeletedFolderCreatesProductsAndAddsButtons()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("quit");

                var folder = terminal.BackOffice.Groups.Single(x => x.Name == Folder);
                Assert.False(folder.Deleted);
                // The deleted folder is kept but renamed with "_deleted", so the new folder can
                // take the name.
                Assert.True(terminal.BackOffice.Groups.Single(x => x.Name == Folder + "_deleted").Deleted);
                // OrderBy makes the check independent of the order in which products were created.
                var products = terminal.BackOffice.Products.Where(x => x.Parent == folder.Id && !x.Deleted).Select(x => x.Name).OrderBy(x => x);
                Assert.Equal(new[] { "Бинго 90", "Моментальная удача", "Числовая 5 из 36" }, products);
                Assert.Contains("|| lottary: Моментальная удача ||--|| iiko: Моментальная удача(articl:", output);
                Assert.Contains("\"grid\": \"9x3\"", output);
                Assert.Contains("[button added] plug-ins menu: Регистрация выплаты по билету", output);
                Assert.Contains("[button added] order screen: Лотерея", output);
            }
        }

        [Fact]
        public void StartRestoresDeletedProductsAndRecreatesThoseThatCannotBe()
        {
            // The seed holds lottery products that were already deleted.
            using (var terminal = new Terminal(backOfficeSeed: "data/backoffice-restore.json"))
            {
                var output = terminal.Run("quit");

                var products = terminal.BackOffice.Products;
                Assert.False(products.Single(x => x.Name == "Бинго 90").Deleted);
                // Of the two "Числовая 5 из 36" products, the one whose main unit ends in 4 stays
                // deleted. A new one is created in its place (next assertion).
                Assert.True(products.Single(x => x.Name == "Числовая 5 из 36" && x.MainUnit.ToString().EndsWith("4")).Deleted);
                Assert.Single(products, x => x.Name == "Числовая 5 из 36" && !x.Deleted);
                Assert.Single(products, x => x.Name == "Моментальная удача" && !x.Deleted);
                Assert.DoesNotContain("[log error]", output);
            }
        }

        [Fact]
        public void RecheckSyncsAgainWithoutAddingButtonsTwice()
        {
            using (var terminal = new Terminal())
            {
                // Kept outside the action so the assertion after the run can see whether the
                // re-check restored it.
                Stubs.BackOffice.Entity bingo = null;
                var output = terminal.Run("@delete\n" + Recheck + "\nquit", ("delete", () =>
                {
                    bingo = terminal.BackOffice.Products.Single(x => x.Name == "Бинго 90" && !x.Deleted);
                    bingo.Deleted = true;
                }));

                Assert.False(bingo.Deleted);
                // One sale-place check at start and one from the re-check.
                Assert.Equal(2, Count(output, "Sale place is active."));
                // The re-check syncs again but adds no second copy of either button.
                Assert.Equal(1, Count(output, "[button added] plug-ins menu: Регистрация выплаты по билету"));
                Assert.Equal(1, Count(output, "[button added] order screen: Лотерея"));
                Assert.DoesNotContain("[log error]", output);
            }
        }

        [Fact]
        public void ClosingTheCashSessionEmptiesBothCaches()
        {
            using (var terminal = new Terminal())
            {
                string before = null;
                // @look takes both caches before close-session, proving they held the coupon and
                // the checked instant ticket.
                terminal.Run("new\n" + Scripts.BingoCoupon + Scripts.InstantCheck("3030303000011", "4711") +
                    "@look\nclose-session\nquit", ("look", () => before = terminal.Data("lotteryCache.json") + terminal.Data("instantlyLotteryCache.json")));

                Assert.Contains("1010102000001", before);
                Assert.Contains("3030303000011", before);
                // "{}" is an empty JSON object: the file is rewritten, not deleted.
                Assert.Equal("{}", terminal.Data("lotteryCache.json"));
                Assert.Equal("{}", terminal.Data("instantlyLotteryCache.json"));
            }
        }

        [Fact]
        public void QuittingDisposesEveryButtonAndSubscription()
        {
            using (var terminal = new Terminal())
            {
                var output = terminal.Run("quit");

                // Three buttons: the re-check, the payout registration and the order screen
                // "Лотерея".
                Assert.Equal(3, Count(output, "[button removed]"));
                // Carriage returns are removed so the check does not depend on line endings.
                Assert.EndsWith("[plug-in disposed] buttons left: 0, subscriptions left: 0\n", output.Replace("\r", ""));
            }
        }

        [Fact]
        public void GetDrawInfoReadsTheDrawFromTheOperator()
        {
            using (var terminal = new Terminal())
            {
                var output = new StringWriter();
                // The probe's log lines go to the StringWriter given to Host.Invoke.
                Host.Invoke(terminal.PluginPath, terminal.DataDirectory, output, typeof(DrawInfoProbe).GetMethod(nameof(DrawInfoProbe.Run)));

                Assert.Contains("DRAW {\"productType\":\"BINGO_LOTTERY\",\"productCode\":\"101010\",\"drawNumber\":\"0149\",\"drawDate\":\"2026-12-01T18:00:00Z\",\"main\":[5,17,23,38,41,56,62,74,80,88],\"sub\":[],\"ticketCount\":0,\"winAmount\":250000,\"jackpotFinal\":900000", output.ToString());
                // "True" means the lookup of draw 9999 returned null. The static LastRequestError
                // then holds the operator's message.
                Assert.Contains("UNKNOWN True Draw 9999 of product 101010 not found", output.ToString());
            }
        }
    }

    /// <summary>Runs inside the plug-in's domain, where the plug-in's settings are read.</summary>
    public static class DrawInfoProbe
    {
        /// <summary>
        /// Logs the draw serialized with Json.NET, then a null check for an unknown draw and the
        /// client's last error. Both lines go through the Log that the host set up in
        /// PluginContext.
        /// </summary>
        public static void Run()
        {
            var client = new VelvoLiaApiClient();
            PluginContext.Log.Info("DRAW " + JsonConvert.SerializeObject(client.GetDrawInfo("101010", "0149")));
            PluginContext.Log.Info($"UNKNOWN {client.GetDrawInfo("101010", "9999") == null} {VelvoLiaApiClient.LastRequestError}");
        }
    }
}
