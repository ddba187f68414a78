/*
 * Connects a lottery service to the POS front terminal: at startup it checks the sale place,
 * matches lottery products against terminal products and loads an optional JSON config, then
 * registers menu buttons and order notifications. Card slides on the order screen are parsed into
 * a logic code and handed to LotteryHelper, which reserves tickets. Closing an order registers
 * each reserved ticket found in LotteryCache. Deleting an order or items cancels the reservations,
 * and closing the cafe session clears the cache. Static fields hold state shared with the helpers:
 * credentials, the current client phone, the certificate path and the loaded config.
 */
using LormeDor.Front.VelvoLia.Models;
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.Common;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;

namespace LormeDor.Front.VelvoLia
{
    [PluginLicenseModuleId(21016318)]
    public class VelvoLiaPlugin : IFrontPlugin
    {
        /// <summary>
        /// Initialised once per process, when the class is first used, by authenticating with a
        /// fixed PIN, and shared through this public static field.
        /// </summary>
        public static ICredentials Credentials = PluginContext.Operations.AuthenticateByPin("<PIN>");
        /// <summary>
        /// Holds every button and notification handle so Dispose can release them; the same list is
        /// also the lock object used in StartPlugin.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Static, so it is shared by every plugin instance in the process, not reset per instance.
        /// </summary>
        private static bool _isStarted;
        /// <summary>
        /// Shared with the lottery helpers; ShowLotteryMenu resets it to empty after a menu session
        /// finishes normally.
        /// </summary>
        public static string CurrentClientPhone = string.Empty;
        /// <summary>
        /// Strips the assembly file name from its full path, leaving the folder with its trailing
        /// separator, e.g. "C:\Plugins\VelvoLia\LormeDor.Front.VelvoLia.dll" becomes
        /// "C:\Plugins\VelvoLia\"; the file name must match exactly for the replace to work.
        /// </summary>
        private static string _localPath = Assembly.GetExecutingAssembly().Location.Replace("LormeDor.Front.VelvoLia.dll", "");
        /// <summary>
        /// Static fields initialise in textual order, so _localPath is already set here; an empty
        /// setting falls back to cert-and-key.pfx beside the assembly.
        /// </summary>
        public static string SSLCertFileFullName = string.IsNullOrEmpty(Properties.Settings.Default.CertificateFileFullName) ? _localPath + "cert-and-key.pfx" : Properties.Settings.Default.CertificateFileFullName;
        private static string _lottaryConfigFullName = _localPath + "lotteryConfig.json";
        /// <summary>
        /// Default config used when lotteryConfig.json is absent; StartPlugin replaces it only when
        /// the file exists.
        /// </summary>
        public static LotteryConfig LotterysConfig = new LotteryConfig();

        public VelvoLiaPlugin()
        {
            // Logs the folder where the certificate and config files are looked for.
            PluginContext.Log.Info("Local path: " + _localPath);
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            // This button is added before the start check, so a failed sale-place check can be
            // retried from the plugins menu without restarting.
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Лотерея: Проверить точку продаж", 
                x =>
                {
                    StartPlugin();
                }));

            // Subscribed unconditionally here rather than in StartPlugin, so card slides are
            // handled even when the sale-place check fails and before the start finishes.
            _subscriptions.Add(PluginContext.Notifications.OrderEditCardSlided.Subscribe(e => OrderEditCardSlided(e)));

            // The returned task is not awaited, so the constructor returns while StartPlugin may
            // still be waiting in the product-matching retry loop.
            StartPlugin();
        }

        private async Task StartPlugin()
        {
            PluginContext.Log.Info("Ssl cert full file name: " + SSLCertFileFullName);

            // On failure StartPlugin stops here, leaving the order-screen button and the order
            // notifications unregistered until a later run passes.
            if (!LotteryHelper.CheckSalePlace())
                return;

            IikoHelper.GenerateProductsList();

            if(LotteryHelper.ProductsList != null)
            {
                // Retries until every product id in ProductsList resolves; First throws an
                // InvalidOperationException while products created by GenerateProductsList have
                // not yet reached the terminal.
                while (true)
                    try
                    {
                        // Product list is fetched again on every retry, so products that arrive
                        // while waiting are picked up.
                        var allIikoProducts = PluginContext.Operations.GetAllProducts();
                        var message = "Matching iiko products with lottery products:";
                        foreach (var lotteryProduct in LotteryHelper.ProductsList)
                        {
                            // ProductsList entries map a lottery key to a terminal product id,
                            // compared here against each product's Id.
                            var iikoNewProduct = allIikoProducts.First(x => x.Id == lotteryProduct.Value);
                            message += $"\n|| lottary: {lotteryProduct.Key} ||--|| iiko: {iikoNewProduct.Name}(articl:{iikoNewProduct.Number}) ||";
                        }
                        PluginContext.Log.Info(message);
                        break;
                    } catch (Exception e)
                    {
                        // Recognised by its type, as the message text depends on the UI culture.
                        if (e is InvalidOperationException){
                            // Waits ten seconds before looping back to fetch and match the whole
                            // list again.
                            await Task.Delay(10_000);
                            PluginContext.Log.Warn("Created products have not been uploaded to iikoFornt yet. Recheck after 10 seconds.");
                        } else
                        {
                            // Any other exception ends StartPlugin, skipping the config load and
                            // all registrations below.
                            throw;
                        }
                    }
            }

            PluginContext.Log.Info("Lottary config full file name: " + _lottaryConfigFullName);

            // A missing config file keeps whatever config is already loaded: the default on the
            // first run, or the last file read on later runs.
            if (File.Exists(_lottaryConfigFullName))
                LotterysConfig = JsonConvert.DeserializeObject<LotteryConfig>(File.ReadAllText(_lottaryConfigFullName));

            // Logs the effective config, whether loaded from the file or the default.
            PluginContext.Log.Info("Lottary config:\n " + JsonConvert.SerializeObject(LotterysConfig, Formatting.Indented));

            // StartPlugin also runs from the menu button; the check stops buttons and notification
            // handlers from being added twice, while the product matching and config reload above
            // repeat on every call. The flag is taken under a lock, as the start may still be
            // retrying when the button runs it again.
            lock (_subscriptions)
            {
                if (_isStarted) return;
                _isStarted = true;
            }

            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("Регистрация выплаты по билету",
                x =>
                {
                    LotteryHelper.WinningRegistration(x.Item1);
                }));

            _subscriptions.Add(PluginContext.Operations.AddButtonToOrderEditScreen("Лотерея",
                 OrderEditScreenButton, "M 5 5 V 86 H 86 V 5 H 5 M 5 31 H 39 V 32 H 5 Z M 9 11 H 12 V 23 H 18 V 26 H 9 V 11 M 22 11 V 26 H 33 V 11 H 22 M 25 14 H 30 V 23 H 25 Z V 14 M 37 11 V 14 H 42 V 26 H 45 V 14 H 50 V 11 Z Z M 54 11 V 14 H 59 V 26 H 62 V 14 H 67 V 11 H 54 M 71 11 H 71 H 82 V 26 H 71 V 11 M 74 14 V 24 H 79 H 79 V 14 H 74 M 49 31 H 86 V 32.1 H 49 Z M 16 37 H 56 V 36 V 35 H 16 Z M 65 37 H 74 V 35 H 65 Z M 14 40 H 75 V 79 H 14 V 40 M 21 40 V 79 H 23 V 40 Z M 30 40 V 79 H 32 V 40 Z M 39 40 V 79 H 39 H 41 V 40 Z M 48 40 V 79 H 50 V 40 Z M 57 40 V 79 H 59 V 40 Z M 65 40 V 78.9 H 66.9 V 40 Z M 14 45.1 H 75 V 47 H 14 Z M 14 52.1 V 52.1 H 75 V 54 H 14 Z M 14 59.2 H 75 V 61.1 H 14 Z M 14 65.9 H 74.981 V 68.2 H 14 Z M 14.026 72.957 H 75 V 74.983 H 13.981 Z"));

            // Only order changes whose entity is in Closed status reach OrderClosed, which
            // registers the reserved tickets.
            _subscriptions.Add(PluginContext.Notifications.OrderChanged
                .Select(e => e.Entity)
                .Where(x => x.Status == OrderStatus.Closed)
                .Subscribe(OrderClosed));

            // Order and item deletions cancel reservations, and session closing clears the cache,
            // so no reserved tickets carry over.
            _subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(e => BeforeDeleteOrder(e)));
            _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(e => CafeSessionClosing(e)));
            _subscriptions.Add(PluginContext.Notifications.BeforeDeleteNonPrintedItems.Subscribe(e => BeforeDeleteNonPrintedItems(e)));
            _subscriptions.Add(PluginContext.Notifications.BeforeDeletePrintedItems.Subscribe(e => BeforeDeletePrintedItems(e)));
        }

        /// <summary>
        /// Cancels the reservation for every item still present in the order, passing the view
        /// manager so the helper can show dialogs.
        /// </summary>
        private void BeforeDeleteOrder((IOrder, IUser, IViewManager) obj)
        {
            var order = obj.Item1;
            PluginContext.Log.Info($"Before delete order - {order.Number} - {order.Id}");
            foreach (var item in order.Items.Where(x => !x.Deleted))
            {
                LotteryHelper.CancelReserveLottery(item, obj.Item3, order);
            }
        }

        /// <summary>
        /// Cancels reservations only for the root items passed in; the modifier collection is not
        /// used.
        /// </summary>
        private void BeforeDeleteNonPrintedItems((IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager) obj)
        {
            PluginContext.Log.Info($"BeforeDeleteNonPrintedItems, order - {obj.Item1.Number} - {obj.Item1.Id}");
            foreach (var item in obj.Item2)
            {
                LotteryHelper.CancelReserveLottery(item, obj.Item5, obj.Item1);
            }
        }

        /// <summary>
        /// Same as the non-printed case, but the tuple also carries the deletion method, which
        /// moves the view manager to the sixth element.
        /// </summary>
        private void BeforeDeletePrintedItems((IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager) obj)
        {
            PluginContext.Log.Info($"BeforeDeletePrintedItems, order - {obj.Item1.Number} - {obj.Item1.Id}");
            foreach (var item in obj.Item2)
            {
                LotteryHelper.CancelReserveLottery(item, obj.Item6, obj.Item1);
            }
        }

        /// <summary>
        /// Returns the ticket helper's result, or false when the track is not one of this plugin's
        /// codes or when processing throws.
        /// </summary>
        private bool OrderEditCardSlided((CardInputDialogResult, IOrder, IOperationService, IViewManager) arg)
        {
            try
            {
                PluginContext.Log.Info("Card slided:\n" + JsonConvert.SerializeObject(arg.Item1, Formatting.Indented));

                // A null Track2 throws at the length check and is caught by the outer handler,
                // which shows an error.
                var track = arg.Item1.Track2;

                if (track.Length < 10)
                    return false;  //Штрих-код слишком маленькой длины.
                // Both the first nine characters and the rest must parse as long, so letters,
                // signs or a tail too long for a long reject the track; the parsed value itself is
                // not used later.
                if (!long.TryParse(track.Substring(0, 9), out long lotteryCode) ||
                    !long.TryParse(track.Substring(9, track.Length - 9), out lotteryCode) )
                    return false;  // Штрих-код сгенерирован не нами. Значения не числа или закодированы в формате, отличном от EAN.13
                #region Типы билетов:

                // 1.	Лотереи в целом
                // 2.	Эл. лотереи, клубные лотереи
                // 3.	Тираж
                // 4.	Конкретный эл. билет
                // 5.	Код переключения для печати

                var dateCode = track.Substring(0, 6);

                // Example: for track "1234567890123" the date code is "123456" and the seventh
                // character '7' is the logic code.
                var logicCode = LottaryLogicCode.NONE;
                try
                {
                    // The digit is used as an index into the enum values in their sorted order,
                    // not as the numeric enum value; a non-digit or out-of-range index throws and
                    // is reported below.
                    logicCode = (LottaryLogicCode)Enum.GetValues(typeof(LottaryLogicCode)).GetValue(int.Parse(track.Substring(6, 1)));
                }
                catch (Exception)
                {
                    arg.Item3.AddErrorMessage($"Не найден тип билета по логическому коду " + track.Substring(6, 1), "VelvoLiaPlugin");
                    return false;  // Штрих-код сгенерирован не нами. Логический код не соответствует ни одному билету.
                }

                // Only ETicket, Coupon and Ticket are dispatched; every other code, including
                // NONE, is refused with its Description text shown to the user.
                switch (logicCode)
                {
                    case LottaryLogicCode.ETicket:
                        return LotteryHelper.ProcessingCardSlideETicket(arg.Item4, arg.Item3, arg.Item2, track, dateCode);
                    case LottaryLogicCode.Coupon:
                        return LotteryHelper.ProcessingCardSlideCoupon(arg.Item4, arg.Item3, arg.Item2, track, dateCode);
                    case LottaryLogicCode.Ticket:
                        return LotteryHelper.ProcessingCardSlideTicket(arg.Item4, arg.Item3, arg.Item2, track, dateCode);
                    default:
                        PluginContext.Log.Warn($"Ticket type \"{logicCode}\" is not intended to be scanned.");
                        arg.Item3.AddErrorMessage($"Тип билета \"{logicCode.GetDescription()}\" не предназначен для сканирования.", "VelvoLiaPlugin");
                        return false;  // Сканирование эл.лотерей запрещено.
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Catches errors from parsing and from the helper calls alike, shows the raw track
                // to the user and logs the full exception, then falls through to return false.
                arg.Item3.AddErrorMessage("Не удалось проверить билет по номеру " + arg.Item1.Track2, "VelvoLiaPlugin");
                PluginContext.Log.Error($"Check ticket error {arg.Item1.Track2}:\n{ex}");
            }
            return false;
        }

        /// <summary>
        /// Each item is registered in its own try block, so one failed ticket does not stop the
        /// others in the same order.
        /// </summary>
        private void OrderClosed(IOrder order)
        {
            if (Properties.Settings.Default.FullLogging)
                PluginContext.Log.Info($"Order №{order.Number} closed");

            foreach (var orderItem in order.Items.Where(x => !x.Deleted))
            {
                // Filled by RegisterLottery so the error message and error cheque can name the
                // ticket even when registration fails partway.
                string ticketNumber = string.Empty;
                try
                {
                    if (Properties.Settings.Default.FullLogging)
                        PluginContext.Log.Info($"Order ItemId ({orderItem.Id})");

                    // Reservation data is looked up by order id and item id; items without cached
                    // lottery info, such as ordinary dishes, are skipped.
                    if (LotteryCache.TryGetLotteryInfo(order.Id, orderItem.Id, out var lotteryInfo))
                    {
                        LotteryHelper.RegisterLottery(order, orderItem, lotteryInfo, ref ticketNumber);
                    }
                    else
                    {
                        if (Properties.Settings.Default.FullLogging)
                            PluginContext.Log.Info($"Lottery info not found");
                    }
                }
                catch (Exception ex)
                {
                    // Asks the cashier to refund the payment and prints an error cheque with the
                    // order number and the exception message, because the order is already closed
                    // and paid.
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} " +
                        $"билет. Произведите возврат оплаты.", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"{ex}");

                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, ex.Message ??"", "", null, null, "");
                }
            }
        }

        /// <summary>
        /// Callback for the order-screen button; it only unpacks the tuple into the menu call.
        /// </summary>
        private void OrderEditScreenButton((IOrder,IOperationService,IViewManager) entity)
        {
            ShowLotteryMenu(entity.Item1, entity.Item2, entity.Item3);
        }
        
        /// <summary>
        /// Indices 0 to 2 of the chooser map to the three options in the order they are added.
        /// </summary>
        private void ShowLotteryMenu(IOrder order, IOperationService os, IViewManager vm)
        {
            var tryLottery = false;
            List<string> options = new List<string>();
            options.Add("Бинго");
            options.Add("Числовая лотерея");
            options.Add("Моментальная лотерея");

            var response = LotteryHelper.ShowChooserPopup(vm, options, "Лотерея");
            switch (response)
            {
                case 0:
                    // A false result from a Try method sets tryLottery, so the menu is shown
                    // again.
                    tryLottery = !LotteryHelper.TryProcessingBingoLottery(vm, os, order);
                    break;
                case 1:
                    tryLottery = !LotteryHelper.TryProcessingNumberLottery(vm, os, order);
                    break;
                case 2:
                    tryLottery = !LotteryHelper.TryProcessingInstantLottery(vm, os, order);
                    break;
                default:
                    //вызов был по нажатию enter; Ничего не делаем, т.к. уже лежит ответ.
                    //Событие мы не подписываем, т.к. выбор быстрой и случайной лотерей происходит автоматически.
                    //Переход на предыдущий экран в таком случае не нужен.
                    return;
            }
            if (tryLottery)
            {
                // Recursive call; each nested menu returns here and then reaches the phone reset
                // below.
                ShowLotteryMenu(order, os, vm);
            }
            // Reached only after a choice was made; the early return for other responses skips
            // this reset.
            CurrentClientPhone = string.Empty;

        }

        /// <summary>
        /// Clears every cached reservation, so orders closed after the session ends find no lottery
        /// info and register no tickets.
        /// </summary>
        private void CafeSessionClosing((IReceiptPrinter, IViewManager) obj)
        {
            PluginContext.Log.Info("Cash is cleared.");
            LotteryCache.Clear();
        }

        /// <summary>
        /// Logs the unobserved task exception and adds the restaurant and terminal group details to
        /// its Data.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
        }

        /// <summary>
        /// Same as the task handler, for exceptions unhandled anywhere in the application domain;
        /// ExceptionObject is cast to Exception.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
        }

        /// <summary>
        /// Releases every button and notification subscription added in the constructor and in
        /// StartPlugin, and the exception handlers added in the constructor.
        /// </summary>
        public void Dispose()
        {
            // Disposing the handles removes the buttons and ends the notification subscriptions;
            // _isStarted is not reset here.
            foreach (var subscription in _subscriptions)
                subscription.Dispose();
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
        }
    }
}
