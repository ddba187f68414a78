/*
 * Sells lottery products from the POS and follows each ticket through to registration or
 * cancellation. The cashier picks or scans a bingo, numeric or instant product, and the shared API
 * client validates it; bingo e-tickets are also reserved. An order item is then added at the price
 * the service returned, and the request and response are cached in LotteryCache under the order ID
 * and the new item ID. Later, RegisterLottery reads that entry, registers the ticket and prints a
 * cheque, and CancelReserveLottery reverses a reservation or registration when the item is
 * removed. Instant tickets can also be checked for a win, cached by ticket number, and have their
 * payout registered by WinningRegistration.
 */
using LormeDor.Front.VelvoLia.Models.ApiClients;
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.Bingo;
using LormeDor.Front.VelvoLia.Models.DTOs.Cache;
using LormeDor.Front.VelvoLia.Models.DTOs.Common;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Request;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Response;
using LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests;
using LormeDor.Front.VelvoLia.Models.DTOs.Other;
using LormeDor.Front.VelvoLia.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.VelvoLia.Models
{
    /// <summary>
    /// Holds no per-order state of its own. Everything that must survive between adding an item,
    /// registering it and cancelling it lives in LotteryCache, keyed by order ID and order item ID,
    /// or by ticket number for instant win checks.
    /// </summary>
    public static class LotteryHelper
    {
        /// <summary>
        /// One client instance is shared by every method. A null or false result from any of its
        /// calls means failure, and the methods then read the static
        /// VelvoLiaApiClient.LastRequestError to show the reason to the cashier.
        /// </summary>
        private static VelvoLiaApiClient _apiClient = new VelvoLiaApiClient();

        /// <summary>
        /// Словарь продуктов внешней системы и айдишников товаров на iiko сервере
        /// </summary>
        public static Dictionary<string, Guid> ProductsList = new Dictionary<string, Guid>();

        /// <summary>
        /// Проверка активности точки продаж лоттереи
        /// </summary>
        /// <returns></returns>
        public static bool CheckSalePlace()
        {
            // Both the log entry and the cashier's error include the configured sale place, so a
            // wrong setting shows up in either one. The caller decides what to do with the false
            // result.
            if (!_apiClient.CheckSalePlace())
            {
                PluginContext.Log.Error($"Warking whith velvolia stoped. Cann't check sale place by {Settings.Default.SalePlace}");
                PluginContext.Operations.AddErrorMessage($"Работа с национальной лотереей приостановлена.\nНе удается найти точку продаж ({Settings.Default.SalePlace}) или она неактивна.", "VelvoLiaPlugin");
                return false;
            }
            PluginContext.Log.Info($"Sale place is active.");
            return true;
        }

        /// <summary>
        /// Регистрация лотереи
        /// </summary>
        /// <param name="order"></param>
        /// <param name="item"></param>
        /// <param name="lotteryInfo"></param>
        /// <param name="ticketNumber"></param>
        public static void RegisterLottery(IOrder order, IOrderRootItem item, CacheLotteryInfo lotteryInfo, ref string ticketNumber)
        {
            // Built from the terminal name, order number, order ID and item ID, so each order item
            // sends its own value. For example, terminal "T1" and order 15 give
            // "T1_15_<orderId>_<itemId>".
            var salePoint = $"{PluginContext.Operations.GetHostTerminal().Name}_{order.Number}_{order.Id}_{item.Id}";
            // Stops a second registration of the same item. Either a stored response or an earlier
            // failure flag ends the call, so a failed registration is not retried from here; the
            // cashier was already told to refund.
            if (lotteryInfo.RegisterResponse != null || lotteryInfo.IsRegisterResponseError)
            {
                PluginContext.Log.Info($"Lottery was registered earlier. \n {JsonConvert.SerializeObject(lotteryInfo.RegisterResponse, Formatting.Indented)}");
                return;
            }

            string drawDate;
            // DrawDate is Unix time in milliseconds. It is converted to the local time zone and
            // formatted as hours:minutes, then day.month.year, for the printed cheque.
            var date = DateTimeOffset.FromUnixTimeMilliseconds(lotteryInfo.SelectedProduct.DrawDate);
            date = date.ToLocalTime();
            drawDate = date.ToString("HH:mm dd.MM.yyyy");
            // The branch is chosen by the runtime type of the ValidateRequest stored when the item
            // was added: bingo ticket, bingo coupon, numeric combination, numeric coupon or
            // instant ticket. Each branch builds its register request, caches it, calls the
            // service, and then either flags the error or caches the response and prints.
            if (lotteryInfo.ValidateRequest is BingoValidateTicketRequest validateTicketRequest)
            {
                // For an e-ticket picked from the list, the reservation holds the ticket number
                // that was actually reserved. A scanned ticket has no ReserveTicketResponse, so
                // the scanned number from the validation request is used.
                ticketNumber = (lotteryInfo.ReserveTicketResponse != null) ? (lotteryInfo.ReserveTicketResponse.TicketNumber) : (validateTicketRequest.TicketNumber);
                var request = new BingoRegisterTicketRequest(validateTicketRequest.ProductCode, ticketNumber, lotteryInfo.Phone, salePoint, order.Cashier.Name, lotteryInfo.TiketPrice, lotteryInfo.TiketPrice, 0);
                // The request is stored in the entry and the cache is written before the remote
                // call. If the call throws, the entry still records what was sent.
                lotteryInfo.RegisterRequest = request;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                // A null response means the service refused or the call failed; the text of the
                // reason is in LastRequestError.
                lotteryInfo.RegisterResponse = _apiClient.RegisterBingoTicket(request);
                if (lotteryInfo.RegisterResponse == null)
                {
                    // Setting the flag and saving it makes any later call for this item stop at
                    // the guard at the top. The cashier gets a refund message, and an error cheque
                    // with the ticket number is printed.
                    lotteryInfo.IsRegisterResponseError = true;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.\n{VelvoLiaApiClient.LastRequestError}", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\n{VelvoLiaApiClient.LastRequestError}");
                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, "Бинго билет.", "");
                    return;
                }
                else
                {
                    // The response is saved before printing, so an exception thrown while printing
                    // does not lose the record of the registration.
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    // The cheque takes the ticket number, draw number and price from the
                    // registration response. It takes the numbers from the cache entry, which only
                    // the bingo e-ticket path fills, and null for additional numbers.
                    PrintHelper.PrintLotteryCheque(lotteryInfo.SelectedProduct.ProductCode, lotteryInfo.SelectedProduct.ProductName, lotteryInfo.RegisterResponse.TicketNumber, lotteryInfo.RegisterResponse.DrawNumber, drawDate, lotteryInfo.Numbers, null, lotteryInfo.RegisterResponse.TicketPrice, lotteryInfo.Phone);
                }
            }
            else if (lotteryInfo.ValidateRequest is BingoValidateCouponRequest validateCouponRequest)
            {
                // A coupon is identified by its scanned coupon number, which is used for all
                // messages and the error cheque. Its draw number comes from the validation request
                // built when the coupon was added.
                ticketNumber = validateCouponRequest.CouponNumber;
                var request = new BingoRegisterCouponRequest(validateCouponRequest.ProductCode, validateCouponRequest.CouponNumber, validateCouponRequest.DrawNumber, lotteryInfo.Phone, salePoint, order.Cashier.Name, lotteryInfo.TiketPrice, lotteryInfo.TiketPrice);
                lotteryInfo.RegisterRequest = request;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                // The same cache-before-call order as the ticket branch applies, so a throwing
                // call still leaves the register request in the entry.
                lotteryInfo.RegisterResponse = _apiClient.RegisterBingoCoupon(request);
                if (lotteryInfo.RegisterResponse == null)
                {
                    lotteryInfo.IsRegisterResponseError = true;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.\n{VelvoLiaApiClient.LastRequestError}", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\n{VelvoLiaApiClient.LastRequestError}");
                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, "Бинго купон.", "");

                    return;
                }
                else
                {
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    // For a bingo coupon the printed numbers are those cached from the coupon's
                    // validation response when the item was added.
                    PrintHelper.PrintLotteryCheque(lotteryInfo.SelectedProduct.ProductCode, lotteryInfo.SelectedProduct.ProductName, lotteryInfo.RegisterResponse.TicketNumber, lotteryInfo.RegisterResponse.DrawNumber, drawDate, lotteryInfo.Numbers, null, lotteryInfo.RegisterResponse.TicketPrice, lotteryInfo.Phone);
                }
            }
            else if (lotteryInfo.ValidateRequest is NumericValidateCombinationRequest validateCombinationReques)
            {
                // The combination the cashier entered or generated is sent as it was validated,
                // together with its draw number. ticketNumber is not set before this call, so the
                // failure messages below show whatever value the caller passed in.
                var request = new NumericRegisterRequest(validateCombinationReques.ProductCode, validateCombinationReques.Numbers, validateCombinationReques.AddNumbers, validateCombinationReques.DrawNumber, lotteryInfo.Phone, salePoint, order.Cashier.Name, lotteryInfo.TiketPrice, lotteryInfo.TiketPrice, 0);
                lotteryInfo.RegisterRequest = request;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                lotteryInfo.RegisterResponse = _apiClient.RegisterNumeric(request);
                if (lotteryInfo.RegisterResponse == null)
                {
                    lotteryInfo.IsRegisterResponseError = true;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.\n{VelvoLiaApiClient.LastRequestError}", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\n{VelvoLiaApiClient.LastRequestError}");
                    // Unlike the other error cheques, this one carries the product code and both
                    // number lists, because a combination has no ticket number until it is
                    // registered.
                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, "Числовая комбинация.", validateCombinationReques.ProductCode, validateCombinationReques.Numbers, validateCombinationReques.AddNumbers);
                    return;
                }
                else
                {
                    // The combination's ticket number is known only from the registration.
                    ticketNumber = lotteryInfo.RegisterResponse.TicketNumber;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    // The printed numbers and additional numbers come from the register request,
                    // which holds the cashier's combination.
                    PrintHelper.PrintLotteryCheque(lotteryInfo.SelectedProduct.ProductCode, lotteryInfo.SelectedProduct.ProductName, lotteryInfo.RegisterResponse.TicketNumber, lotteryInfo.RegisterResponse.DrawNumber, drawDate, request.Numbers, request.AddNumbers, lotteryInfo.RegisterResponse.TicketPrice, lotteryInfo.Phone);
                }
            }
            else if (lotteryInfo.ValidateRequest is NumericValidateCouponRequest validateNumericCouponRequest)
            {
                // The coupon request only supplies the product code, coupon number and draw
                // number. The numbers to register come from the validation response stored when
                // the coupon was added, cast to NumericValidateCouponResponse.
                var validateCouponResponse = lotteryInfo.ValidateResponse as NumericValidateCouponResponse;
                ticketNumber = validateNumericCouponRequest.CouponNumber;
                var request = new NumericRegisterRequest(validateNumericCouponRequest.ProductCode, validateCouponResponse.Numbers, validateCouponResponse.AddNumbers, validateNumericCouponRequest.DrawNumber, lotteryInfo.Phone, salePoint, order.Cashier.Name, lotteryInfo.TiketPrice, lotteryInfo.TiketPrice, 0);
                lotteryInfo.RegisterRequest = request;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                lotteryInfo.RegisterResponse = _apiClient.RegisterNumeric(request);
                if (lotteryInfo.RegisterResponse == null)
                {
                    lotteryInfo.IsRegisterResponseError = true;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.\n{VelvoLiaApiClient.LastRequestError}", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\n{VelvoLiaApiClient.LastRequestError}");
                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, "Числовой купон.", "");
                    return;
                }
                else
                {
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    // Numbers are printed from the register request, which now holds the numbers
                    // the coupon was validated with.
                    PrintHelper.PrintLotteryCheque(lotteryInfo.SelectedProduct.ProductCode, lotteryInfo.SelectedProduct.ProductName, lotteryInfo.RegisterResponse.TicketNumber, lotteryInfo.RegisterResponse.DrawNumber, drawDate, request.Numbers, request.AddNumbers, lotteryInfo.RegisterResponse.TicketPrice, lotteryInfo.Phone);
                }
            }
            else if (lotteryInfo.ValidateRequest is InstantValidateTicketRequest validateInstantTicket)
            {
                // The instant register request carries no phone and no product code; the ticket
                // number and sale point identify the sale.
                ticketNumber = validateInstantTicket.TicketNumber;
                var request = new InstantRegisterTicketRequest(ticketNumber, salePoint, order.Cashier.Name, lotteryInfo.TiketPrice, lotteryInfo.TiketPrice, 0);
                lotteryInfo.RegisterRequest = request;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                lotteryInfo.RegisterResponse = _apiClient.RegisterInstantTicket(request);
                if (lotteryInfo.RegisterResponse == null)
                {
                    lotteryInfo.IsRegisterResponseError = true;
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                    PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.\n{VelvoLiaApiClient.LastRequestError}", "VelvoLiaPlugin");
                    PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\n{VelvoLiaApiClient.LastRequestError}");
                    PrintHelper.PrintErrorCheque(order.Number, ticketNumber, "Моментальный билет.", "");
                    return;
                }
                else
                {
                    // On success this branch only saves the response. The notification after the
                    // branch chain is the cashier's only confirmation.
                    LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                }
            }
            else
            {
                // Any other request type counts as a failed registration. The flag is set so later
                // calls stop at the guard, and the cashier is told to refund.
                lotteryInfo.IsRegisterResponseError = true;
                LotteryCache.AddOrUpdate(order.Id, item.Id, lotteryInfo);
                PluginContext.Operations.AddErrorMessage($"Не удалось зарегистрировать {ticketNumber} билет. Произведите возврат оплаты.", "VelvoLiaPlugin");
                // The runtime type name of the stored request goes into the log and the error
                // cheque, so it is clear which type was not handled.
                PluginContext.Log.Warn($"Failed to register {ticketNumber} ticket. Refund.\nTiket type not allowed ({lotteryInfo.ValidateRequest.GetType()})");
                PrintHelper.PrintErrorCheque(order.Number, ticketNumber, $"Тип билета ({lotteryInfo.ValidateRequest.GetType()}) не поддерживается.", "");
                return;
            }

            // Reached only on success, because every failure branch returns. By now ticketNumber
            // has also been written back to the caller through ref.
            PluginContext.Operations.AddNotificationMessage($"Билет {ticketNumber} успешно зарегистрирован.", "VelvoLiaPlugin");
        }

        /// <summary>
        /// Регистраци выигрыша
        /// </summary>
        /// <param name="_vm"></param>
        public static void WinningRegistration(IViewManager _vm)
        {
            try
            {
                // The extended dialog accepts a barcode scan, a card swipe or a typed number. A
                // null result means the cashier closed it, and nothing happens.
                var inputDialogResult = _vm.ShowExtendedInputDialog("Регистрация выплаты выигрыша", "Отсканируйте или введите номер билета.", new ExtendedInputDialogSettings
                {
                    EnableCardSlider = true,
                    EnableBarcode = true,
                    TabTitleBarcode = "Введите номер билета"
                });
                if (inputDialogResult == null)
                {
                    return;
                }

                // Each result type supplies the ticket number from its own field: the barcode
                // text, the card's Track2, or the typed number as a decimal string. Any other
                // result type leaves the string empty, and the cache lookup below then fails.
                string ticketNumber = String.Empty;
                PluginContext.Log.Info(JsonConvert.SerializeObject(inputDialogResult));
                if (inputDialogResult is BarcodeInputDialogResult)
                {
                    ticketNumber = (inputDialogResult as BarcodeInputDialogResult).Barcode;
                }
                if (inputDialogResult is CardInputDialogResult)
                {
                    ticketNumber = (inputDialogResult as CardInputDialogResult).Track2;
                }
                if (inputDialogResult is NumberInputDialogResult)
                {
                    ticketNumber = (inputDialogResult as NumberInputDialogResult).Number.ToString();
                }

                // The only entries in this cache are those written by the check branch of
                // TryProcessingInstantLottery, keyed by the full scanned Track2. A ticket that has
                // not been checked there is reported as not found.
                if (LotteryCache.TryGetLotteryInfo(ticketNumber, out InstantlyLottarryInfo lotteryInfo))
                {
                    // Three checks run in order before any remote call. The stored verification
                    // must say WIN, no payout may be recorded, and the prize must not exceed
                    // Settings.Default.PrizeMaxValue.
                    if (lotteryInfo.VerifyResponse.TicketStatus != "WIN")
                    {
                        _vm.ShowErrorPopup($"Регистрация выиграша по билету {ticketNumber} невозможна.\n !!!Билет не является выигрышным!!!");
                        PluginContext.Log.Warn($"Tiket {ticketNumber} is not a winning.");
                        return;
                    }
                    // A stored WinRegisterResponse means a payout was already registered through
                    // this method. PAYED comes from the verification response. Both checks use the
                    // state saved at verification time, not a fresh query.
                    if (lotteryInfo.WinRegisterResponse != null || lotteryInfo.VerifyResponse.PayStatus == "PAYED")
                    {
                        _vm.ShowErrorPopup($"Регистрация выиграша по билету {ticketNumber} уже была произведена ранее.");
                        PluginContext.Log.Warn($"Registration of winnings has already been made earlier. Tiket {ticketNumber}");
                        return;
                    }
                    // A prize equal to the limit is allowed. With a limit of 10000, a prize of
                    // 10000 passes and 10001 is refused.
                    if (lotteryInfo.VerifyResponse.TicketPrize > Settings.Default.PrizeMaxValue)
                    {
                        PluginContext.Log.Warn($"Registred instant ticket WIN for ticket {lotteryInfo.VerifyRequest.TicketNumber}");
                        _vm.ShowErrorPopup($"Сумма приза составляет {lotteryInfo.VerifyResponse.TicketPrize} руб.\nПревышена максимальная сумма ({Settings.Default.PrizeMaxValue} руб) по выпате приза.\nРегистрация выигрыша не произведена.");

                        return;
                    }
                    // There is no order here, so a new GUID after the terminal name makes the sale
                    // point value unique for each attempt.
                    var salePoint = $"{PluginContext.Operations.GetHostTerminal().Name}_{Guid.NewGuid()}";
                    var request = new RegisterWinRequest(lotteryInfo.VerifyRequest, salePoint);
                    // The request is cached before the call. On failure only the response stays
                    // null, so a later attempt for the same ticket passes the checks again.
                    lotteryInfo.WinRegisterRequest = request;
                    LotteryCache.AddOrUpdate(ticketNumber, lotteryInfo);
                    RegisterWinResponse result = _apiClient.RegisterInstantTicketWIN(request);
                    if (result == null)
                    {
                        _vm.ShowErrorPopup($"Ошибка регистрации выплаты выигрыша: \n{VelvoLiaApiClient.LastRequestError}");
                        PluginContext.Log.Warn($"Registration instant ticket WIN error: {VelvoLiaApiClient.LastRequestError}");
                    }
                    else
                    {
                        // The response is saved into the same entry, which makes the check on
                        // WinRegisterResponse refuse any further registration for this ticket.
                        lotteryInfo.WinRegisterResponse = result;
                        LotteryCache.AddOrUpdate(ticketNumber, lotteryInfo);
                        PluginContext.Log.Warn($"Registred instant ticket WIN for ticket {lotteryInfo.VerifyRequest.TicketNumber}");
                        _vm.ShowOkPopup("Регистрация выплаты выигрыша", $"Выигрыш по билету {lotteryInfo.VerifyRequest.TicketNumber} успешно зарегистрирован.");
                    }
                }
                else
                {
                    // Covers both a ticket that was never checked and an empty number from an
                    // unrecognised dialog result.
                    PluginContext.Log.Warn($"Could not find ticket by number {ticketNumber}");
                    _vm.ShowErrorPopup($"Не удалось найти билет по номеру {ticketNumber}.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialogs, the cache or the client are logged without a popup.
                PluginContext.Log.Error($"{ex}");
            }

        }

        /// <summary>
        /// Обработчик штрихкода с купоном
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="os"></param>
        /// <param name="order"></param>
        /// <param name="couponNumber"></param>
        /// <param name="productCode"></param>
        public static bool ProcessingCardSlideCoupon(IViewManager vm, IOperationService os, IOrder order, string couponNumber, string productCode)
        {
            // Returns false only when TryGetProduct fails, and that method has already shown the
            // reason. Every other outcome returns true to mark the swipe as handled, including a
            // duplicate or an unsupported lottery type. The processing methods' own results are
            // not passed on.
            if (TryGetProduct(vm, couponNumber, productCode, out ProductInfoBase product, out LotteryTypeName lotteryTypeName))
            {
                switch (lotteryTypeName)
                {
                    case LotteryTypeName.BINGO_LOTTERY:
                        // Rejects a coupon whose number already appears in a cached bingo coupon
                        // request of this order. Numeric coupons with the same number are not
                        // compared on this branch.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
                        {
                            if (cacheItemsInfo != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is BingoValidateCouponRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as BingoValidateCouponRequest).CouponNumber == couponNumber)
                                    {
                                        vm.ShowErrorPopup($"Купон уже добавлен в заказ");
                                        return true;
                                    }
                                }
                            }
                        }
                        // ProcessingBingoCoupon repeats this duplicate check before it validates.
                        ProcessingBingoCoupon(vm, os, order, couponNumber, product);
                        return true;
                    case LotteryTypeName.NUMBER_LOTTERY:
                        // Same duplicate rule for numeric coupons, compared only against cached
                        // numeric coupon requests.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo2))
                        {
                            if (cacheItemsInfo2 != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo2.Where(x => x.LotteryInfo.ValidateRequest is NumericValidateCouponRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as NumericValidateCouponRequest).CouponNumber == couponNumber)
                                    {
                                        vm.ShowErrorPopup($"Купон уже добавлен в заказ");
                                        return true;
                                    }
                                }
                            }
                        }
                        // ProcessingNumberCoupon has no duplicate check of its own, so the loop
                        // above is the only one on this path.
                        ProcessingNumberCoupon(vm, os, order, couponNumber, product);
                        return true;
                    // Instant lottery coupons, and any other type TryGetProduct accepts, end here
                    // without adding an item.
                    default:
                        PluginContext.Log.Warn($"Ticket for \"{lotteryTypeName}\" type \"{LottaryLogicCode.Coupon}\" is not intended to be scanned.");
                        os.AddErrorMessage($"Билета для \"{lotteryTypeName.GetDescription()}\" типа  \"{LottaryLogicCode.Coupon.GetDescription()}\" не предназначен для сканирования.", "VelvoLiaPlugin");
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Обработчик штрихкода с билетом
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="os"></param>
        /// <param name="order"></param>
        /// <param name="ticketNumber"></param>
        /// <param name="productCode"></param>
        public static bool ProcessingCardSlideTicket(IViewManager vm, IOperationService os, IOrder order, string ticketNumber, string productCode)
        {
            // Same contract as ProcessingCardSlideCoupon: false only when no product is found,
            // true for every swipe that was handled.
            if (TryGetProduct(vm, ticketNumber, productCode, out ProductInfoBase product, out LotteryTypeName lotteryTypeName))
            {
                switch (lotteryTypeName)
                {
                    case LotteryTypeName.BINGO_LOTTERY:
                        // Duplicates are compared by the full ticket number, only against cached
                        // bingo ticket requests of this order.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
                        {
                            if (cacheItemsInfo != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is BingoValidateTicketRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as BingoValidateTicketRequest).TicketNumber == ticketNumber)
                                    {
                                        vm.ShowErrorPopup($"Билет уже добавлен в заказ");
                                        return true;
                                    }
                                }
                            }
                        }
                        ProcessingBingoTicket(vm, os, order, ticketNumber, product);
                        return true;
                    // Instant tickets are compared with cached instant requests.
                    // ProcessingInstantTicket does not check for duplicates itself, so this loop
                    // guards the swipe path.
                    case LotteryTypeName.INSTANTLY_LOTTERY:
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo2))
                        {
                            if (cacheItemsInfo2 != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo2.Where(x => x.LotteryInfo.ValidateRequest is InstantValidateTicketRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as InstantValidateTicketRequest).TicketNumber == ticketNumber)
                                    {
                                        vm.ShowErrorPopup($"Билет уже добавлен в заказ");
                                        return true;
                                    }
                                }
                            }
                        }
                        ProcessingInstantTicket(vm, os, order, ticketNumber, product);
                        return true;
                    // Numeric lottery tickets are not accepted on this path; the cashier gets an
                    // error message and no item is added.
                    default:
                        PluginContext.Log.Warn($"Ticket for \"{lotteryTypeName}\" type \"{LottaryLogicCode.Ticket}\" is not intended to be scanned.");
                        os.AddErrorMessage($"Билета для \"{lotteryTypeName.GetDescription()}\" типа  \"{LottaryLogicCode.Ticket.GetDescription()}\" не предназначен для сканирования.", "VelvoLiaPlugin");
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Обработчик штрихкода с эл. билетом
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="os"></param>
        /// <param name="order"></param>
        /// <param name="ticketNumber"></param>
        /// <param name="productCode"></param>
        public static bool ProcessingCardSlideETicket(IViewManager vm, IOperationService os, IOrder order, string ticketNumber, string productCode)
        {
            // Only instant lottery e-tickets are accepted. Bingo and numeric products found for an
            // e-ticket fall through to the error message.
            if (TryGetProduct(vm, ticketNumber, productCode, out ProductInfoBase product, out LotteryTypeName lotteryTypeName))
            {
                switch (lotteryTypeName)
                {
                    // The duplicate check matches cached instant ticket requests of this order by
                    // the full ticket number.
                    case LotteryTypeName.INSTANTLY_LOTTERY:
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo2))
                        {
                            if (cacheItemsInfo2 != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo2.Where(x => x.LotteryInfo.ValidateRequest is InstantValidateTicketRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as InstantValidateTicketRequest).TicketNumber == ticketNumber)
                                    {
                                        vm.ShowErrorPopup($"Билет уже добавлен в заказ");
                                        return true;
                                    }
                                }
                            }
                        }
                        ProcessingInstantTicket(vm, os, order, ticketNumber, product);
                        return true;
                    default:
                        PluginContext.Log.Warn($"Ticket for \"{lotteryTypeName}\" type \"{LottaryLogicCode.ETicket}\" is not intended to be scanned.");
                        os.AddErrorMessage($"Билета для \"{lotteryTypeName.GetDescription()}\" типа  \"{LottaryLogicCode.ETicket.GetDescription()}\" не предназначен для сканирования.", "VelvoLiaPlugin");
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Отмена резерва/регистрации в лотерее при удалении позиции
        /// </summary>
        /// <param name="item"></param>
        /// <param name="vm"></param>
        /// <param name="order"></param>
        public static void CancelReserveLottery(IOrderRootItem item, IViewManager vm, IOrder order)
        {
            try
            {
                PluginContext.Log.Warn($"Try get lottery info by id({item.Id})");

                // For a storno order, the lottery data was cached under the original order's ID,
                // so the lookup and the deletions use StornedOrderId.
                if (LotteryCache.TryGetLotteryInfo(order.StornedOrderId.HasValue ? order.StornedOrderId.Value : order.Id, item.Id, out CacheLotteryInfo lotteryInfo))
                {
                    if (lotteryInfo.RegisterResponse == null)
                    {
                        // Only the bingo e-ticket sale in TryProcessingBingoLottery stores a
                        // ReserveTicketResponse, so any other unregistered item ends here.
                        if (lotteryInfo.ReserveTicketResponse == null)
                        {
                            LotteryCache.DeleteCacheLotteryInfo(order.StornedOrderId ?? order.Id, item.Id);
                            PluginContext.Log.Info("Lottery is not reserved.");
                            return;
                        }

                        // The reservation is released with the product code from the validation
                        // request, the reserved ticket number and the phone that was used when
                        // reserving.
                        if (_apiClient.CancelReserveBingoTicket(lotteryInfo.ValidateRequest.ProductCode, lotteryInfo.ReserveTicketResponse.TicketNumber, lotteryInfo.Phone))
                        {
                            PluginContext.Log.Info($"Reservation canceled successfully");
                        }
                        else
                        {
                            // Yes retries the whole method, which reads the cache entry again. No
                            // leaves the reservation on the service and only logs the error.
                            if (vm.ShowYesNoPopup($"Ошибка снятие резерва с билета №{lotteryInfo.ReserveTicketResponse.TicketNumber}", $"Не удалось отменить резерв с билета.\n{VelvoLiaApiClient.LastRequestError}.\nПовторить попытку?"))
                            {
                                CancelReserveLottery(item, vm, order);
                            }
                            else
                            {
                                PluginContext.Log.Warn($"Canceled dereservation whith error: {VelvoLiaApiClient.LastRequestError}");
                            }
                        }
                    }
                    else
                    {
                        var tcket = lotteryInfo.RegisterResponse;
                        PluginContext.Log.Info($"Register response on phone {lotteryInfo.Phone}:\n" + JsonConvert.SerializeObject(lotteryInfo.RegisterResponse));
                        // The registration is cancelled with the stored RegisterRequest and the
                        // ticket number the service returned when registering, which for a
                        // combination is the only ticket number there is.
                        if (_apiClient.CancelRegisterBingoTicket(lotteryInfo.RegisterRequest, tcket.TicketNumber))
                        {
                            PluginContext.Log.Info($"Registration canceled successfully");

                            // An unreserved ticket needs nothing more once its registration is
                            // cancelled, so its entry is removed and the method returns.
                            if (lotteryInfo.ReserveTicketResponse == null)
                            {
                                LotteryCache.DeleteCacheLotteryInfo(order.StornedOrderId ?? order.Id, item.Id);
                                PluginContext.Log.Info("Lottery is not reserved.");
                                return;
                            }

                            // Saved so that a retry of the dereservation below does not deregister again.
                            lotteryInfo.RegisterResponse = null;
                            LotteryCache.AddOrUpdate(order.StornedOrderId ?? order.Id, item.Id, lotteryInfo);

                            // The same dereservation call as in the reserved-only branch; it runs
                            // only after deregistration has succeeded.
                            if (_apiClient.CancelReserveBingoTicket(lotteryInfo.ValidateRequest.ProductCode, lotteryInfo.ReserveTicketResponse.TicketNumber, lotteryInfo.Phone))
                            {
                                PluginContext.Log.Info($"Reservation canceled successfully");
                            }
                            else
                            {
                                // A retry here finds RegisterResponse already cleared in the
                                // cache, so it goes straight to the reserved-only branch.
                                if (vm.ShowYesNoPopup($"Ошибка снятие резерва с билета №{lotteryInfo.ReserveTicketResponse.TicketNumber}", $"Не удалось отменить резерв с билета.\n{VelvoLiaApiClient.LastRequestError}.\nПовторить попытку?"))
                                {
                                    CancelReserveLottery(item, vm, order);
                                }
                                else
                                {
                                    PluginContext.Log.Warn($"Canceled dereservation whith error: {VelvoLiaApiClient.LastRequestError}");
                                }
                            }
                        }
                        else
                        {
                            // A retry after a failed deregistration starts from the top with
                            // RegisterResponse still set, so deregistration is attempted again.
                            if (vm.ShowYesNoPopup($"Ошибка возврата билета №{tcket.TicketNumber}", $"Не удалось отменить регистрацю билета.\n{VelvoLiaApiClient.LastRequestError}.\nПовторить попытку?"))
                            {
                                CancelReserveLottery(item, vm, order);
                            }
                            else
                            {
                                PluginContext.Log.Warn($"Canceled deregistration whith error: {VelvoLiaApiClient.LastRequestError}");
                            }
                        }
                    }

                }
                else
                {
                    // No entry exists under the order ID, or under the storno source order ID, so
                    // there is nothing to cancel on the service.
                    PluginContext.Log.Warn($"Cannot get lotteryInfo by id");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and execution continues to the cache deletion
                // below.
                PluginContext.Log.Warn($"{ex}");
            }

            // Runs after every path that did not return early, including a declined retry, a
            // missing entry and a caught exception, so the item's cache entry is removed whenever
            // the method completes. On a retry, the nested call has already deleted it.
            LotteryCache.DeleteCacheLotteryInfo(order.StornedOrderId ?? order.Id, item.Id);
        }

        /// <summary>
        /// Обработчик бинго лотереи
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static bool TryProcessingBingoLottery(IViewManager _vm, IOperationService _os, IOrder order)
        {
            PluginContext.Log.Info("Bingo Lottery");
            // The order passed in is replaced by the GetOrderById result for the same ID. Its Id
            // and Guests are used when the item is added.
            order = PluginContext.Operations.GetOrderById(order.Id);
            try
            {
                List<string> buttons = new List<string> { "Продажа по купону", "Продажа тиражного билета", "Продажа электронного билета" };
                // The three button positions map to cases 0 to 2. Any other result, such as -1,
                // falls to default and returns false.
                int choice = ShowChooserPopup(_vm, buttons, "Бинго");
                switch (choice)
                {
                    case 0:
                        // A null result means the cashier closed the scan dialog, and the sale
                        // ends without changes.
                        var couponResult = _vm.ShowInputDialog("Просканируйте купон", InputDialogTypes.CardReader);
                        if (couponResult == null)
                        {
                            return false;
                        }
                        var cardResult = couponResult as CardInputDialogResult;
                        PluginContext.Log.Info(JsonConvert.SerializeObject(cardResult));
                        // Track2 layout used by every scan path: the first six characters are the
                        // product code, the seventh is a digit selecting the ticket type, and the
                        // full Track2 is the coupon or ticket number.
                        var productCode = cardResult.Track2.Substring(0, 6);
                        try
                        {
                            // The digit is a position in the array returned by Enum.GetValues,
                            // which is ordered by underlying value; it is not the value itself. A
                            // non-digit throws FormatException and a position past the end throws
                            // IndexOutOfRangeException, and the catch below reports both as an
                            // unknown type.
                            var logicCode = (LottaryLogicCode)Enum.GetValues(typeof(LottaryLogicCode)).GetValue(int.Parse(cardResult.Track2.Substring(6, 1)));
                            if (logicCode != LottaryLogicCode.Coupon)
                            {
                                PluginContext.Log.Warn($"The ticket type must be \"{LottaryLogicCode.Coupon.GetDescription()}\", you scan \"{logicCode.GetDescription()}\".");
                                _os.AddErrorMessage($"Тип билета должен быть \"{LottaryLogicCode.Coupon.GetDescription()}\", вы сканируете \"{logicCode.GetDescription()}\".", "VelvoLiaPlugin");
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            _os.AddErrorMessage($"Не найден тип билета по логическому коду {cardResult.Track2.Substring(6, 1)}", "VelvoLiaPlugin");
                            return false;
                        }
                        // Checked before any remote call, so a rescanned coupon costs no request.
                        // ProcessingBingoCoupon checks again.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
                        {
                            if (cacheItemsInfo != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is BingoValidateCouponRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as BingoValidateCouponRequest).CouponNumber == cardResult.Track2)
                                    {
                                        _vm.ShowErrorPopup($"Купон уже добавлен в заказ");
                                        return false;
                                    }
                                }
                            }
                        }
                        // Passing BINGO_LOTTERY makes TryGetProduct refuse a product of another
                        // lottery type with a popup.
                        if (!TryGetProduct(_vm, cardResult.Track2, productCode, out ProductInfoBase couponProduct, out LotteryTypeName lotteryTypeName, LotteryTypeName.BINGO_LOTTERY))
                        {
                            return false;
                        }
                        return ProcessingBingoCoupon(_vm, _os, order, cardResult.Track2, couponProduct);
                    case 1:
                        // Paper draw ticket: the same scan, type-digit, duplicate and product
                        // checks as the coupon case, with Ticket as the required type.
                        var ticketResult = _vm.ShowInputDialog("Просканируйте штрих код", InputDialogTypes.CardReader);
                        if (ticketResult == null)
                        {
                            return false;
                        }
                        var cardResult2 = ticketResult as CardInputDialogResult;
                        PluginContext.Log.Info(JsonConvert.SerializeObject(cardResult2));
                        _vm.ChangeProgressBarMessage("Проверяю билет...");
                        try
                        {
                            var logicCode = (LottaryLogicCode)Enum.GetValues(typeof(LottaryLogicCode)).GetValue(int.Parse(cardResult2.Track2.Substring(6, 1)));
                            if (logicCode != LottaryLogicCode.Ticket)
                            {
                                PluginContext.Log.Warn($"The ticket type must be \"{LottaryLogicCode.Ticket.GetDescription()}\", you scan \"{logicCode.GetDescription()}\".");
                                _os.AddErrorMessage($"Тип билета должен быть \"{LottaryLogicCode.Ticket.GetDescription()}\", вы сканируете \"{logicCode.GetDescription()}\".", "VelvoLiaPlugin");
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            _os.AddErrorMessage($"Не найден тип билета по логическому коду {cardResult2.Track2.Substring(6, 1)}", "VelvoLiaPlugin");
                            return false;
                        }
                        // Duplicates are compared by the full Track2 against cached bingo ticket
                        // requests only.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo2))
                        {
                            if (cacheItemsInfo2 != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo2.Where(x => x.LotteryInfo.ValidateRequest is BingoValidateTicketRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as BingoValidateTicketRequest).TicketNumber == cardResult2.Track2)
                                    {
                                        _vm.ShowErrorPopup($"Билет уже добавлен в заказ");
                                        return false;
                                    }
                                }
                            }
                        }
                        {
                            // The braces only scope productCode2 and product2 to this case.
                            string productCode2 = cardResult2.Track2.Substring(0, 6);
                            if (!TryGetProduct(_vm, cardResult2.Track2, productCode2, out ProductInfoBase product2, out LotteryTypeName lotteryTypeName2, LotteryTypeName.BINGO_LOTTERY))
                            {
                                return false;
                            }
                            // ProcessingBingoTicket does not check for duplicates, so the loop
                            // above is the guard on this path.
                            return ProcessingBingoTicket(_vm, _os, order, cardResult2.Track2, product2);
                        }
                    case 2:
                        {
                            // Only products with a draw number are offered, because
                            // TrySelectProduct drops the others by default.
                            if (!TrySelectProduct(_vm, LotteryTypeName.BINGO_LOTTERY, out ProductInfoBase selectedProduct))
                            {
                                return false;
                            }

                            // These are the defaults when the product has no bingo config entry:
                            // favourite numbers from 1 to 99, at most 25 of them. With an entry,
                            // both come from FavoriteNumbersMaxValue and FavoriteNumbersCount.
                            int mainNumbersMax = 99;
                            int favoriteNumbersCount = 25;
                            var lotteryInfoFromConfig = VelvoLiaPlugin.LotterysConfig.BingoLotterys.FirstOrDefault(x => x.ProductCode == selectedProduct.ProductCode);
                            if (lotteryInfoFromConfig != null)
                            {
                                mainNumbersMax = lotteryInfoFromConfig.FavoriteNumbersMaxValue;
                                favoriteNumbersCount = lotteryInfoFromConfig.FavoriteNumbersCount;
                            }

                            // favoriteNumbers persists across loop passes and is sent with every
                            // list request; an empty list requests an unfiltered set. The loop
                            // ends only when a ticket is confirmed, or by returning false.
                            List<int> favoriteNumbers = new List<int>();
                            BingoTicketsResponse response = null;
                            bool isSelectTicket = true;
                            BingoTicketResponse selectedTicket = null;
                            do
                            {
                                // A null response is a hard failure that ends the sale, unlike an
                                // empty ticket list, which is handled below.
                                response = _apiClient.GetBingoTicketsList(selectedProduct.ProductCode, favoriteNumbers);
                                if (response == null)
                                {
                                    _vm.ShowErrorPopup($"Не удалось получить данные для отображения\n{VelvoLiaApiClient.LastRequestError}");
                                    return false;
                                }

                                // The two extra buttons are appended after the tickets, so an
                                // index below showOthersIndex is always a ticket position in
                                // response.Tickets.
                                List<string> ticketButtons = response.Tickets.Select(x => x.CombinationNumber).ToList();
                                ticketButtons.Add("Показать другие");
                                int showOthersIndex = ticketButtons.Count - 1;
                                ticketButtons.Add("Любимые числа");
                                int favoriteNumbersIndex = ticketButtons.Count - 1;
                                // The default of favoriteNumbersIndex leads to entering favourite
                                // numbers again when the list is empty and the cashier answers
                                // "Yes".
                                int ticketChoice = favoriteNumbersIndex;
                                // An empty list without favourites is a hard error. With
                                // favourites, the cashier chooses: Yes keeps ticketChoice at
                                // favoriteNumbersIndex to enter new numbers, No clears them and
                                // refetches through showOthersIndex, and Cancel exits.
                                if (response.Tickets.Count == 0)
                                {
                                    if (favoriteNumbers.Count == 0)
                                    {
                                        _vm.ShowErrorPopup($"Не удалось получить данные для отображения\n{VelvoLiaApiClient.LastRequestError}");
                                        return false;
                                    }
                                    var dialog = _vm.ShowYesNoCancelPopup($"Не удалось найти билеты по любимым числам.", $"{string.Join<int>(",", favoriteNumbers.ToArray())}\n\nУказать другие любимые числа?\nДа - указать другие любимые числа\n Нет - получить список билетов без любимых чисел\n Отмена - выйти");
                                    if (!dialog.HasValue)
                                    {
                                        return false;
                                    }
                                    if (!dialog.Value)
                                    {
                                        favoriteNumbers.Clear();
                                        ticketChoice = showOthersIndex;
                                    }
                                }
                                else
                                {
                                    // With tickets present, the cashier picks a combination or one
                                    // of the two extra buttons.
                                    ticketChoice = ShowChooserPopup(_vm, ticketButtons, "Бинго");
                                }

                                // A -1 result is treated as a closed chooser, and the sale ends.
                                if (ticketChoice == -1)
                                {
                                    return false;
                                }
                                else if (ticketChoice == showOthersIndex)
                                {
                                    // continue jumps to the loop condition, which is still true
                                    // here, so the list is requested again with the same favourite
                                    // numbers.
                                    continue;
                                }
                                else if (ticketChoice == favoriteNumbersIndex)
                                {
                                    _vm.ShowOkPopup($"Бинго лотерея", $"Необходимо указать массив любимых чисел.\nМаксимум {favoriteNumbersCount} чис.");
                                    // TryGetFavoriteNumbersList starts a new list, because
                                    // continueFromNumber defaults to 0, so earlier favourites are
                                    // replaced. If the cashier enters none, the sale ends.
                                    if (TryGetFavoriteNumbersList(_vm, ref favoriteNumbers, " любимое", " любимые", mainNumbersMax, favoriteNumbersCount))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    // Any other index is a ticket position, because the tickets
                                    // come before the two extra buttons in ticketButtons.
                                    selectedTicket = response.Tickets[ticketChoice];

                                    List<int> intNumbers = selectedTicket.Numbers;
                                    string numbers = string.Empty;
                                    if (lotteryInfoFromConfig != null)
                                    {
                                        try
                                        {
                                            // Grid is "columns x rows" from the print template.
                                            // For "5x3" with 15 numbers, rows one to three take
                                            // positions 0–4, 5–9 and 10–14, and the loop stops
                                            // once row*columns reaches the count. The row check
                                            // cuts off numbers beyond rows*columns. A grid without
                                            // an 'x' or with non-numeric parts throws and falls
                                            // back below.
                                            var col = lotteryInfoFromConfig.PrintTemplate.Grid.Split('x');
                                            int columns = int.Parse(col[0]); //количество колонок
                                            int rows = int.Parse(col[1]); //количество строк
                                            int row = 0;
                                            int count = 0;
                                            // start and count move in step: each cell printed
                                            // advances both by one, so each row continues where
                                            // the previous one ended.
                                            int start = count;
                                            do
                                            {
                                                ++row;
                                                string line = string.Empty;
                                                if (row > rows)
                                                    break;
                                                // The bound stops at the end of the current row or
                                                // at the end of the list, whichever comes first, so
                                                // a short last row is printed partially.
                                                for (int index = start; index < row * columns && index < intNumbers.Count; ++index)
                                                {
                                                    string number = intNumbers[count].ToString();
                                                    // A zero marks an empty cell and prints as six
                                                    // spaces, the width of a two-digit number plus its
                                                    // two-space gap. 7 prints as "07  " and 42 as "42
                                                    // ".
                                                    if (number == "0")
                                                    {
                                                        line += "      ";
                                                        ++start;
                                                        ++count;
                                                    }
                                                    else
                                                    {
                                                        line += (number.Length == 1 ? "0" + number : number) + "  ";
                                                        ++start;
                                                        ++count;
                                                    }
                                                }
                                                numbers = numbers + line + "\n";
                                            }
                                            while (row * columns < intNumbers.Count);
                                        }
                                        catch (Exception ex)
                                        {
                                            // On any layout error the numbers are shown
                                            // comma-separated instead, and the exception is
                                            // logged.
                                            numbers = string.Join<int>(", ", selectedTicket.Numbers.ToArray());
                                            PluginContext.Log.Warn($"{ex}");
                                        }
                                    }
                                    else
                                    {
                                        numbers = string.Join<int>(", ", selectedTicket.Numbers.ToArray());
                                    }

                                    // Yes sets isSelectTicket to false and leaves the loop with
                                    // this ticket. No runs the loop again and fetches a new list.
                                    isSelectTicket = !_vm.ShowYesNoPopup($"Подтверждение выбора билета.", $"Выбрать билет №{selectedTicket.CombinationNumber}?\n Числа:\n{numbers}");
                                }
                            }
                            while (isSelectTicket);
                            PluginContext.Log.Info("Выбран " + JsonConvert.SerializeObject(selectedTicket));

                            // The combination number stands in as the ticket number for
                            // reservation. RegisterLottery later prefers the number the
                            // reservation returned.
                            var validateRequest = new BingoValidateTicketRequest(selectedProduct.ProductCode, selectedTicket.CombinationNumber);
                            if (!TryGetPhoneNumber(_vm, out string phone))
                            {
                                return false;
                            }
                            // The ticket is reserved on the service before the item exists in the
                            // order. CancelReserveLottery releases the reservation when the item
                            // is removed.
                            var reservedTicket = _apiClient.ReserveBingoTicket(selectedProduct.DrawNumber, validateRequest, phone);
                            if (reservedTicket == null)
                            {
                                PluginContext.Log.Warn("Reserve ticket error");
                                _vm.ShowErrorPopup($"Ну удалось зарезервировать билет\n{VelvoLiaApiClient.LastRequestError}");
                                return false;
                            }
                            // The order item is priced with the price the reservation returned.
                            decimal price = reservedTicket.TicketPrice;
                            var productId = LotteryHelper.ProductsList[selectedProduct.ProductName];

                            var product = PluginContext.Operations.GetProductById(productId);
                            // One item per ticket, for the first guest, on the default course,
                            // added with the plugin's credentials.
                            var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                            // RegisterLottery and CancelReserveLottery later read this entry,
                            // keyed by order ID and the new item ID. ReserveTicketResponse drives
                            // both of them, and Numbers is kept for the printed cheque.
                            LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                            {
                                Phone = phone,
                                ReserveTicketResponse = reservedTicket,
                                SelectedProduct = selectedProduct,
                                ValidateRequest = validateRequest,
                                Type = CacheLotteryType.Bingo_Tiket,
                                TiketPrice = price,
                                Numbers = selectedTicket.Numbers
                            });
                            _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                            PluginContext.Log.Info("Added item " + product.Name);
                            return true;
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception on this path, including a missing ProductsList key or a failed
                // dialog cast, is logged and shown, and the method returns false.
                PluginContext.Log.Warn($"{ex}");
                _vm.ShowErrorPopup("Ошибка: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Обработчик бинго купона
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <param name="couponNumber"></param>
        /// <param name="lottaryProduct"></param>
        /// <returns></returns>
        public static bool ProcessingBingoCoupon(IViewManager _vm, IOperationService _os, IOrder order, string couponNumber, ProductInfoBase lottaryProduct)
        {
            _vm.ChangeProgressBarMessage("Проверяю купон...");
            // The duplicate check is repeated here so that both the menu path and the swipe path
            // are covered.
            if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
            {
                if (cacheItemsInfo != null)
                {
                    foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is BingoValidateCouponRequest))
                    {
                        if ((cacheItemInfo.LotteryInfo.ValidateRequest as BingoValidateCouponRequest).CouponNumber == couponNumber)
                        {
                            _vm.ShowErrorPopup($"Купон уже добавлен в заказ");
                            return false;
                        }
                    }
                }
            }
            // The draw number comes from the product found for the coupon; TryGetProduct copied
            // the first draw's number into it.
            var validateRequest = new BingoValidateCouponRequest(lottaryProduct.ProductCode, lottaryProduct.DrawNumber, couponNumber);
            var bingoResult = _apiClient.CheckBingoCopoun(validateRequest);
            // The phone is asked for only after the coupon validates, so an invalid coupon never
            // prompts for one. Cancelling the phone dialog adds nothing.
            if (bingoResult != null)
            {
                if (!TryGetPhoneNumber(_vm, out string phone))
                {
                    return false;
                }
                // The price and the bingo numbers both come from the coupon's validation response.
                decimal price = bingoResult.TicketPrice;
                var productId = LotteryHelper.ProductsList[lottaryProduct.ProductName];

                var product = PluginContext.Operations.GetProductById(productId);
                var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                // ValidateResponse and Numbers are stored so RegisterLottery can print the
                // coupon's numbers without another request.
                LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                {
                    Phone = phone,
                    SelectedProduct = lottaryProduct,
                    ValidateRequest = validateRequest,
                    ValidateResponse = bingoResult,
                    Type = CacheLotteryType.Bingo_Coupon,
                    TiketPrice = price,
                    Numbers = bingoResult.Numbers
                });
                _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                PluginContext.Log.Info("Added item " + product.Name);
                return true;
            }
            else
            {
                // A null validation result is reported as a missing coupon, with the service's
                // error text attached.
                PluginContext.Log.Warn("Coupon not found");
                _vm.ShowErrorPopup($"Купон не найден\n{VelvoLiaApiClient.LastRequestError}");
                return false;
            }
        }

        /// <summary>
        /// Обработчик бинго лотерейного билета
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <param name="ticketNumber"></param>
        /// <param name="lottaryProduct"></param>
        /// <returns></returns>
        public static bool ProcessingBingoTicket(IViewManager _vm, IOperationService _os, IOrder order, string ticketNumber, ProductInfoBase lottaryProduct)
        {
            // There is no duplicate check here; both callers check cached bingo ticket requests
            // before calling.
            var validateRequest = new BingoValidateTicketRequest(lottaryProduct.ProductCode, ticketNumber);
            var bingoTicket = _apiClient.CheckBingoTicket(validateRequest);
            if (bingoTicket != null)
            {
                // The phone is asked for only after the ticket validates; cancelling the dialog
                // abandons the sale.
                if (!TryGetPhoneNumber(_vm, out string phone))
                {
                    return false;
                }
                decimal price = bingoTicket.TicketPrice;
                var productId = LotteryHelper.ProductsList[lottaryProduct.ProductName];

                var product = PluginContext.Operations.GetProductById(productId);
                var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                // No ReserveTicketResponse is stored. RegisterLottery therefore registers the
                // scanned number, and CancelReserveLottery only deletes the entry while the ticket
                // is unregistered.
                LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                {
                    Phone = phone,
                    SelectedProduct = lottaryProduct,
                    ValidateRequest = validateRequest,
                    ValidateResponse = bingoTicket,
                    Type = CacheLotteryType.Bingo_Tiket,
                    TiketPrice = price,
                });
                _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                PluginContext.Log.Info("Added item " + product.Name);
                return true;
            }
            else
            {
                PluginContext.Log.Warn("Ticket not found");
                _vm.ShowErrorPopup($"Билет не найден\n{VelvoLiaApiClient.LastRequestError}");
                return false;
            }
        }

        /// <summary>
        /// Обработчик числовой лотереи
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static bool TryProcessingNumberLottery(IViewManager _vm, IOperationService _os, IOrder order)
        {
            try
            {
                List<string> buttons = new List<string> { "Продажа по купону", "Продажа электроннго билета" };
                // Case 0 sells by a scanned coupon, case 1 an electronic ticket with entered or
                // generated numbers. Any other result returns false.
                int choice = ShowChooserPopup(_vm, buttons, "Числовая лотерея");
                switch (choice)
                {
                    case 0:
                        var couponResult = _vm.ShowInputDialog("Просканируйте купон", InputDialogTypes.CardReader);
                        if (couponResult == null)
                        {
                            return false;
                        }
                        var cardResult = couponResult as CardInputDialogResult;
                        PluginContext.Log.Info(JsonConvert.SerializeObject(cardResult));
                        _vm.ChangeProgressBarMessage("Проверяю купон...");
                        try
                        {
                            // The same type-digit decoding as in the bingo paths; here only the
                            // Coupon type is accepted.
                            var logicCode = (LottaryLogicCode)Enum.GetValues(typeof(LottaryLogicCode)).GetValue(int.Parse(cardResult.Track2.Substring(6, 1)));
                            if (logicCode != LottaryLogicCode.Coupon)
                            {
                                PluginContext.Log.Warn($"The ticket type must be \"{LottaryLogicCode.Coupon.GetDescription()}\", you scan \"{logicCode.GetDescription()}\".");
                                _os.AddErrorMessage($"Тип билета должен быть \"{LottaryLogicCode.Coupon.GetDescription()}\", вы сканируете \"{logicCode.GetDescription()}\".", "VelvoLiaPlugin");
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            _os.AddErrorMessage($"Не найден тип билета по логическому коду {cardResult.Track2.Substring(6, 1)}", "VelvoLiaPlugin");
                            return false;
                        }
                        // Duplicates are checked before the product lookup. ProcessingNumberCoupon
                        // does not check on its own.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
                        {
                            if (cacheItemsInfo != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is NumericValidateCouponRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as NumericValidateCouponRequest).CouponNumber == cardResult.Track2)
                                    {
                                        _vm.ShowErrorPopup($"Купон уже добавлен в заказ");
                                        return false;
                                    }
                                }
                            }
                        }
                        var productCode = cardResult.Track2.Substring(0, 6);
                        // NUMBER_LOTTERY makes TryGetProduct refuse a coupon of another lottery
                        // type.
                        if (!TryGetProduct(_vm, cardResult.Track2, productCode, out ProductInfoBase couponProduct, out LotteryTypeName lotteryTypeName, LotteryTypeName.NUMBER_LOTTERY))
                        {
                            return false;
                        }
                        return ProcessingNumberCoupon(_vm, _os, order, cardResult.Track2, couponProduct);
                    case 1:
                        {
                            if (!TrySelectProduct(_vm, LotteryTypeName.NUMBER_LOTTERY, out ProductInfoBase selectedProduct))
                            {
                                return false;
                            }

                            // Asked before the config is read. Yes skips manual entry for both
                            // main and additional numbers.
                            bool autoGenerate = _vm.ShowYesNoPopup($"Числовая лотерея", $"Сгенерировать случайный набор чисел?");
                            // NumericLotterys may be null; the null-conditional operator then
                            // gives null, which is handled like a missing entry.
                            var lotteryInfoFromConfig = VelvoLiaPlugin.LotterysConfig.NumericLotterys?.FirstOrDefault(x => x.ProductCode == selectedProduct.ProductCode);
                            if (lotteryInfoFromConfig == null)
                            {
                                // A missing config gets a new NumericLottery with both maxima set
                                // to 99; its other properties keep their defaults.
                                lotteryInfoFromConfig = new NumericLottery();
                                PluginContext.Log.Info($"Numberic product {selectedProduct.ProductName}({selectedProduct.ProductCode}) is not configured in lotteryConfig");
                                _vm.ShowErrorPopup($"Максимальное значение числа для лотерей не сконфигурировано.\nБудет назначено максимальное значение 99.");
                                lotteryInfoFromConfig.MainNumbersMaxValue = 99;
                                lotteryInfoFromConfig.AdditionalNumbersMaxValue = 99;
                            }

                            // False here means the cashier ended entry with an empty list, and the
                            // sale ends quietly.
                            if (!TryGenerateNumericValidateCombinationRequest(autoGenerate, _vm, selectedProduct, lotteryInfoFromConfig, out NumericValidateCombinationRequest validateCombinationRequest))
                            {
                                return false;
                            }

                            // The service prices the combination. The cashier sees that price and
                            // can stop before the phone prompt.
                            var combinationResult = _apiClient.CheckNumericCombination(validateCombinationRequest);
                            if (combinationResult != null)
                            {
                                if (!_vm.ShowYesNoPopup($"Результат проверки стоимости билета.", $"Стоимость билета составит {combinationResult.TicketPrice:C}.\nПродолжить регистрацию билета?"))
                                {
                                    return false;
                                }
                                if (!TryGetPhoneNumber(_vm, out string phone))
                                {
                                    return false;
                                }
                                // The item is priced with the service's price, not with the
                                // estimates shown while the numbers were entered.
                                decimal price = combinationResult.TicketPrice;
                                var productId = LotteryHelper.ProductsList[selectedProduct.ProductName];

                                var product = PluginContext.Operations.GetProductById(productId);
                                var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                                // No Numbers are cached here. RegisterLottery takes the
                                // combination from the stored ValidateRequest.
                                LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                                {
                                    Phone = phone,
                                    SelectedProduct = selectedProduct,
                                    ValidateRequest = validateCombinationRequest,
                                    ValidateResponse = combinationResult,
                                    Type = CacheLotteryType.Numeric_Combination,
                                    TiketPrice = price,
                                });
                                _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                                PluginContext.Log.Info("Added item " + product.Name);
                                return true;
                            }
                            else
                            {
                                PluginContext.Log.Warn("Cann't validate numeric combination");
                                _vm.ShowErrorPopup($"Не удалось проверить числовую комбинацию.\n{VelvoLiaApiClient.LastRequestError}");
                                return false;
                            }
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any dialog or call on this path are logged and shown, and the
                // method returns false.
                PluginContext.Log.Warn($"{ex}");
                _vm.ShowErrorPopup("Ошибка: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Обработчик купона числовой лотереи
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <param name="couponNumber"></param>
        /// <param name="lottaryProduct"></param>
        /// <returns></returns>
        public static bool ProcessingNumberCoupon(IViewManager _vm, IOperationService _os, IOrder order, string couponNumber, ProductInfoBase lottaryProduct)
        {
            // Callers must check for duplicates first; this method adds an item for every coupon
            // that validates.
            var validateRequest = new NumericValidateCouponRequest(lottaryProduct.ProductCode, lottaryProduct.DrawNumber, couponNumber);
            var combinationResult = _apiClient.CheckNumericCopoun(validateRequest);
            if (combinationResult != null)
            {
                if (!TryGetPhoneNumber(_vm, out string phone))
                {
                    return false;
                }
                // RegisterLottery later casts this validation response to
                // NumericValidateCouponResponse and takes the numbers to register from it.
                decimal price = combinationResult.TicketPrice;
                var productId = LotteryHelper.ProductsList[lottaryProduct.ProductName];

                var product = PluginContext.Operations.GetProductById(productId);
                var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                {
                    Phone = phone,
                    SelectedProduct = lottaryProduct,
                    ValidateRequest = validateRequest,
                    ValidateResponse = combinationResult,
                    Type = CacheLotteryType.Numeric_Coupon,
                    TiketPrice = price,
                });
                _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                PluginContext.Log.Info("Added item " + product.Name);
                return true;
            }
            else
            {
                // A null validation result is reported as a missing coupon, with the service's
                // error text attached.
                PluginContext.Log.Warn("Coupon not found");
                _vm.ShowErrorPopup($"Купон не найден.\n{VelvoLiaApiClient.LastRequestError}");
                return false;
            }
        }

        /// <summary>
        /// Обработчик моментальной лотереи
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static bool TryProcessingInstantLottery(IViewManager _vm, IOperationService _os, IOrder order)
        {
            try
            {
                List<string> buttons = new List<string> { "Продажа билета", "Проверка билета" };
                // Case 0 sells a scanned ticket. Case 1 only checks a ticket for a win and prints
                // the result, adding no order item.
                int choice = ShowChooserPopup(_vm, buttons, "Моментальная лотерея");
                switch (choice)
                {
                    case 0:
                        var ticketResult = _vm.ShowInputDialog("Просканируйте штрих код", InputDialogTypes.CardReader);
                        if (ticketResult == null)
                        {
                            return false;
                        }
                        var cardResult = ticketResult as CardInputDialogResult;
                        PluginContext.Log.Info(JsonConvert.SerializeObject(cardResult));
                        _vm.ChangeProgressBarMessage("Проверяю билет...");
                        try
                        {
                            var logicCode = (LottaryLogicCode)Enum.GetValues(typeof(LottaryLogicCode)).GetValue(int.Parse(cardResult.Track2.Substring(6, 1)));
                            // Both paper and electronic tickets are accepted for sale; other types
                            // are refused with an error message.
                            if (logicCode != LottaryLogicCode.Ticket && logicCode != LottaryLogicCode.ETicket)
                            {
                                PluginContext.Log.Warn($"The ticket type must be \"{LottaryLogicCode.Ticket.GetDescription()}\" or \"{LottaryLogicCode.ETicket.GetDescription()}\", you scan \"{logicCode.GetDescription()}\".");
                                _os.AddErrorMessage($"Тип билета должен быть \"{LottaryLogicCode.Ticket.GetDescription()}\" или \"{LottaryLogicCode.ETicket.GetDescription()}\", вы сканируете \"{logicCode.GetDescription()}\".", "VelvoLiaPlugin");
                                return false;
                            }
                        }
                        catch (Exception)
                        {
                            _os.AddErrorMessage($"Не найден тип билета по логическому коду {cardResult.Track2.Substring(6, 1)}", "VelvoLiaPlugin");
                            return false;
                        }
                        // Duplicates are compared by the full Track2 against cached instant ticket
                        // requests only.
                        if (LotteryCache.TryGetItemsInfos(order.Id, out List<CacheItemInfo> cacheItemsInfo))
                        {
                            if (cacheItemsInfo != null)
                            {
                                foreach (var cacheItemInfo in cacheItemsInfo.Where(x => x.LotteryInfo.ValidateRequest is InstantValidateTicketRequest))
                                {
                                    if ((cacheItemInfo.LotteryInfo.ValidateRequest as InstantValidateTicketRequest).TicketNumber == cardResult.Track2)
                                    {
                                        _vm.ShowErrorPopup($"Билет уже добавлен в заказ");
                                        return false;
                                    }
                                }
                            }
                        }
                        var productCode = cardResult.Track2.Substring(0, 6);
                        // INSTANTLY_LOTTERY makes TryGetProduct refuse a ticket of another lottery
                        // type.
                        if (!TryGetProduct(_vm, cardResult.Track2, productCode, out ProductInfoBase product, out LotteryTypeName lotteryTypeName, LotteryTypeName.INSTANTLY_LOTTERY))
                        {
                            return false;
                        }
                        return ProcessingInstantTicket(_vm, _os, order, cardResult.Track2, product);
                    case 1:
                        var controlTicketResult = _vm.ShowInputDialog("Просканируйте штрих код", InputDialogTypes.CardReader);
                        if (controlTicketResult == null)
                        {
                            return false;
                        }
                        var controlCardResult = controlTicketResult as CardInputDialogResult;
                        PluginContext.Log.Info(JsonConvert.SerializeObject(controlCardResult));
                        _vm.ChangeProgressBarMessage("Проверяю билет...");

                        // The check path skips the type-digit and duplicate checks and passes no
                        // lottery type, so TryGetProduct accepts any supported type here.
                        string productCode2 = controlCardResult.Track2.Substring(0, 6);
                        string ticketNumber = controlCardResult.Track2;
                        if (!TryGetProduct(_vm, controlCardResult.Track2, productCode2, out ProductInfoBase product2, out LotteryTypeName lotteryTypeName2))
                        {
                            return false;
                        }

                        var inputDialogResult = _vm.ShowInputDialog("Введите проверочный номер.", InputDialogTypes.NumberInput);
                        if (inputDialogResult == null)
                        {
                            return false;
                        }
                        _vm.ChangeProgressBarMessage("Проверяю билет...");
                        // The check number the cashier typed is sent as a decimal string, along
                        // with the product code and the full Track2.
                        var verifyInstantTicketWinRequest = new VerifyInstantTicketWinRequest(product2.ProductCode, ticketNumber, (inputDialogResult as NumberInputDialogResult).Number.ToString());
                        var validatedTicket = _apiClient.VerifyInstantTicketWin(verifyInstantTicketWinRequest);
                        if (validatedTicket != null)
                        {
                            // The verification is cached by ticket number, which is the key
                            // WinningRegistration looks up. A repeated check overwrites the entry
                            // with the newer status.
                            LotteryCache.AddOrUpdate(ticketNumber, new InstantlyLottarryInfo { VerifyRequest = verifyInstantTicketWinRequest, VerifyResponse = validatedTicket });
                            ShowVerifyWinPopupAndPrintCheque(_vm, validatedTicket, product2);
                            return true;
                        }
                        else
                        {
                            PluginContext.Log.Warn("Ticket not found");
                            _vm.ShowErrorPopup($"Билет не найден\n{VelvoLiaApiClient.LastRequestError}");
                            return false;
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Warn($"{ex}");
                _vm.ShowErrorPopup("Ошибка: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Обработчик лотерейного моментального билета
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="_os"></param>
        /// <param name="order"></param>
        /// <param name="ticketNumber"></param>
        /// <param name="lottaryProduct"></param>
        /// <returns></returns>
        public static bool ProcessingInstantTicket(IViewManager _vm, IOperationService _os, IOrder order, string ticketNumber, ProductInfoBase lottaryProduct)
        {
            // Instant tickets need no phone: no prompt is shown and the entry stores an empty
            // string.
            var validateRequest = new InstantValidateTicketRequest(lottaryProduct.ProductCode, ticketNumber);
            var instantTicket = _apiClient.CheckInstantTicket(validateRequest);
            if (instantTicket != null)
            {
                // The item is priced with the price from the validation response.
                decimal price = instantTicket.TicketPrice;
                var productId = LotteryHelper.ProductsList[lottaryProduct.ProductName];

                var product = PluginContext.Operations.GetProductById(productId);
                var orderProductItem = _os.AddOrderProductItem(1M, product, order, order.Guests.First(), null, VelvoLiaPlugin.Credentials, OrderItemCourse.DEFAULT_COURSE, price);
                LotteryCache.AddOrUpdate(order.Id, orderProductItem.Id, new CacheLotteryInfo()
                {
                    Phone = "",
                    SelectedProduct = lottaryProduct,
                    ValidateRequest = validateRequest,
                    ValidateResponse = instantTicket,
                    Type = CacheLotteryType.Instant_Ticket,
                    TiketPrice = price,
                });
                _os.AddNotificationMessage("Добавлена позиция " + product.Name, "Лотерея");
                PluginContext.Log.Info("Added item " + product.Name);
                return true;
            }
            else
            {
                PluginContext.Log.Warn("Ticket not found");
                _vm.ShowErrorPopup($"Билет не найден\n{VelvoLiaApiClient.LastRequestError}");
                return false;
            }
        }

        #region Helpers

        /// <summary>
        /// Получение номера телефона
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        private static bool TryGetPhoneNumber(IViewManager _vm, out string phoneNumber)
        {
            // A phone entered earlier is offered first. It was stored already normalised, so
            // reusing it skips the checks below.
            if (!string.IsNullOrEmpty(VelvoLiaPlugin.CurrentClientPhone) && _vm.ShowYesNoPopup("Укажите номер телефона", $"Использовать ранее введенный номер телефона {VelvoLiaPlugin.CurrentClientPhone}?"))
            {
                phoneNumber = VelvoLiaPlugin.CurrentClientPhone;
                return true;
            }

            phoneNumber = string.Empty;
            var result = _vm.ShowExtendedInputDialog("Укажите номер телефона", "Введите номер телефона клиента", new ExtendedInputDialogSettings
            {
                EnablePhone = true,
                TabTitlePhone = "Телефон"
            });
            // A null result means the cashier closed the dialog; phoneNumber stays empty and the
            // caller abandons the sale.
            if (result == null)
            {
                return false;
            }
            var phoneResult = result as PhoneInputDialogResult;
            // Any input that contains "+79" passes. Otherwise the error is shown and the prompt
            // repeats through recursion until the input passes or the cashier cancels.
            if (!phoneResult.PhoneNumber.Contains("+79"))
            {
                _vm.ShowErrorPopup("Номер телефона указан некорректно, должен начинаться с +79...");
                return TryGetPhoneNumber(_vm, out phoneNumber);
            }
            PluginContext.Log.Info(phoneResult.PhoneNumber);
            // The plus sign is stripped, so "+79…" becomes "79…". A leading 8 is then replaced
            // with 7.
            phoneNumber = phoneResult.PhoneNumber.Replace("+", "");
            if (phoneNumber[0] == '8')
            {
                phoneNumber = "7" + phoneNumber.Remove(0, 1);
            }

            // Saved for the next sale, so the cashier can reuse it at the first prompt.
            VelvoLiaPlugin.CurrentClientPhone = phoneNumber;
            return true;
        }

        /// <summary>
        /// Генерация запроса валидации комбинации
        /// </summary>
        /// <param name="lotteryInfoFromConfig"></param>
        /// <param name="selectedProduct"></param>
        /// <param name="validateTiketRequest"></param>
        /// <returns></returns>
        private static bool TryGenerateNumericValidateCombinationRequest(bool isAutoGenerate, IViewManager _vm, ProductInfoBase selectedProduct, NumericLottery lotteryInfoFromConfig, out NumericValidateCombinationRequest validateTiketRequest)
        {
            // Returns false with a null request when the cashier ends the main or additional entry
            // with an empty list; otherwise it builds a request. Manual entry and generation share
            // isAutoGenerate, so switching to generation during main entry also generates the
            // additional numbers.
            validateTiketRequest = null;
            List<int> numbersList = new List<int>();
            if (!isAutoGenerate)
            {
                // continueFromNumber is the count of positions already prompted. 0 means start a
                // new list; a positive value keeps appending to the current one.
                int continueFromNumber = 0;
                var inputLabel = selectedProduct.MainNumbersMin == selectedProduct.MainNumbersMax ? $"{selectedProduct.MainNumbersMin} чис." : $"Мин. {selectedProduct.MainNumbersMin}, макс {selectedProduct.MainNumbersMax} чис.";
                _vm.ShowOkPopup($"Числовая лотерея", $"Необходимо указать массив основных чисел.\n{inputLabel}");

                // The outer loop repeats until at least MainNumbersMin numbers are collected. With
                // MainNumbersMin 0, one pass is enough.
                do
                {
                    if (continueFromNumber == 0)
                    {
                        numbersList = new List<int>();
                    }

                    // The inner loop collects at most MainNumbersMax numbers. It stops when
                    // continueFromNumber reaches that limit or when the cashier ends input.
                    do
                    {
                        continueFromNumber++;
                        IInputDialogResult result;
                        // Repeats the prompt until a new number is in range or the cashier accepts
                        // the end of input.
                        while (true)
                        {
                            result = _vm.ShowInputDialog($"Введите {continueFromNumber} число (от 1 до {lotteryInfoFromConfig.MainNumbersMaxValue})\n{(numbersList.Count > 0 ? $"Выбранные числа: {string.Join<int>(", ", numbersList.ToArray())}" : "")}", InputDialogTypes.NumberInput);
                            if (result == null)
                            {
                                // Closing the prompt on an empty list ends input at once. With
                                // numbers present, the cashier decides what to do with the last
                                // one.
                                if (numbersList.Count == 0)
                                {
                                    break;
                                }

                                int lastNumber = numbersList.Last();
                                bool? dialog = _vm.ShowYesNoCancelPopup($"Лотерея", $"Удалить последнее введенное число - {lastNumber}?\n Да - удалить число\n Нет - оставить текущий набор чисел и продолжить регистрацию лотереи\n Отмена - продолжить заполнять список чисел");
                                // Cancel just shows the prompt again for the same position.
                                if (!dialog.HasValue)
                                {
                                    continue;
                                }
                                else if (dialog.Value)
                                {
                                    // Yes drops the last number and steps back one position. For
                                    // example, after three numbers the prompt for number 4 becomes
                                    // the prompt for number 3 again.
                                    numbersList.Remove(numbersList.Last());
                                    continueFromNumber--;
                                    continue;
                                }
                                else
                                {
                                    // No keeps the list and leaves the prompt loop with result
                                    // still null, which the check below turns into leaving the
                                    // inner loop.
                                    break;
                                }
                            }
                            else if (numbersList.Contains((result as NumberInputDialogResult).Number))
                            {
                                _vm.ShowErrorPopup("Число уже добавлено в массив.");

                                continue;
                            }
                            else if ((result as NumberInputDialogResult).Number > 0 && (result as NumberInputDialogResult).Number <= lotteryInfoFromConfig.MainNumbersMaxValue)
                            {
                                // The accepted range is 1 to MainNumbersMaxValue inclusive;
                                // numbers already in the list were refused above.
                                break;
                            }
                            else
                            {
                                _vm.ShowErrorPopup($"Число должно быть в диапазоне от 1 до {lotteryInfoFromConfig.MainNumbersMaxValue}.");
                            }
                        }

                        if (result == null)
                        {
                            break;
                        }

                        numbersList.Add((result as NumberInputDialogResult).Number);
                        // Price hints are shown only for a variable count, where the minimum is
                        // non-zero and differs from the maximum. At exactly the minimum, the
                        // cashier is told that extra numbers raise the price. The prices are
                        // C(count, min) × MinPrice: with min 5 and MinPrice 100, that is 100 now
                        // and C(6,5) × 100 = 600 for one more number.
                        if (selectedProduct.MainNumbersMin != 0 && numbersList.Count == selectedProduct.MainNumbersMin && selectedProduct.MainNumbersMin != selectedProduct.MainNumbersMax)
                        {
                            _vm.ShowOkPopup($"Числовая лотерея", $"Каждое следующее число будет увеличивать стоимость билета, пропорционально их количеству." +
                                                                  $"\nТекущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, 1, 1, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб" +
                                                                  $"\nБудущая стоимость билета: {GetNumberETicketPrice(numbersList.Count + 1, selectedProduct.MainNumbersMin, 1, 1, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб");
                        }

                        else if (selectedProduct.MainNumbersMin != 0 && numbersList.Count > selectedProduct.MainNumbersMin && selectedProduct.MainNumbersMin != selectedProduct.MainNumbersMax)
                        {
                            // Above the minimum, only the two prices are shown. With 6 numbers of
                            // min 5, that is 600 now and C(7,5) × 100 = 2100 for the next.
                            _vm.ShowOkPopup($"Числовая лотерея", $"\nТекущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, 1, 1, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб" +
                                                                  $"\nБудущая стоимость билета: {GetNumberETicketPrice(numbersList.Count + 1, selectedProduct.MainNumbersMin, 1, 1, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб");
                        }
                    }
                    while (continueFromNumber < selectedProduct.MainNumbersMax);
                    // An empty list aborts the whole request; a non-empty one is shown to the
                    // cashier for review.
                    if (numbersList.Count != 0)
                    {
                        _vm.ShowOkPopup("Выбранные числа", string.Join<int>(", ", numbersList.ToArray()));
                    }
                    else
                    {
                        return false;
                    }

                    // Too few numbers: Yes restarts with a new list, No keeps appending from the
                    // next position, and Cancel switches to random generation.
                    if (numbersList.Count < selectedProduct.MainNumbersMin)
                    {
                        bool? dialog = _vm.ShowYesNoCancelPopup($"Числовая лотерея", $"Текущее кол-во чисел в массиве {numbersList.Count}, а должно быть {(selectedProduct.MainNumbersMin == selectedProduct.MainNumbersMax ? selectedProduct.MainNumbersMin.ToString() : $"{selectedProduct.MainNumbersMin}-{selectedProduct.MainNumbersMax}")} . Ввести числа по новой? " +
                                                                                      "\nДа - повторно ввести массив чисел" +
                                                                                      "\nНет - продолжить ввод чисел в текущий массив" +
                                                                                      "\nОтмена - сгенерировать случайный массив чисел");
                        if (!dialog.HasValue)
                        {
                            // break leaves the outer loop even though the count is short. The
                            // generation below replaces the whole list.
                            isAutoGenerate = true;
                            break;
                        }
                        else if (dialog.Value)
                        {
                            continueFromNumber = 0;
                        }
                        else
                        {
                            continueFromNumber = numbersList.Count;
                        }
                    }
                }
                while (numbersList.Count < selectedProduct.MainNumbersMin);
            }

            // Also reached after Cancel in the shortfall dialog, in which case the manually
            // entered main numbers are discarded.
            if (isAutoGenerate)
            {
                numbersList = new List<int>();
                // Generates exactly MainNumbersMin distinct numbers. Random.Next's upper bound is
                // exclusive, hence MainNumbersMaxValue + 1, which gives values from 1 to
                // MainNumbersMaxValue.
                for (int i = 0; i < selectedProduct.MainNumbersMin; i++)
                {
                    var random = new Random();
                    int number = 0;
                    do
                    {
                        number = random.Next(1, lotteryInfoFromConfig.MainNumbersMaxValue + 1);
                    }
                    while (numbersList.Contains(number));
                    numbersList.Add(number);
                }
                _vm.ShowOkPopup("Сгенерированны числа", string.Join<int>(", ", numbersList.ToArray()));
            }

            var addNumbersList = new List<int>();
            // Additional numbers are collected only when the product allows any; otherwise an
            // empty list is sent.
            if (selectedProduct.AddNumbersMax > 0)
            {
                // The same entry procedure as for main numbers, bounded by AddNumbersMin and
                // AddNumbersMax and by AdditionalNumbersMaxValue.
                if (!isAutoGenerate)
                {
                    int continueFromNumber2 = 0;
                    var inputLabel = selectedProduct.AddNumbersMin == selectedProduct.AddNumbersMax ? $"{selectedProduct.AddNumbersMin} чис." : $"Мин. {selectedProduct.AddNumbersMin}, макс {selectedProduct.AddNumbersMax} чис.";
                    _vm.ShowOkPopup($"Числовая лотерея", $"Необходимо указать массив дополнительных чисел.\n {inputLabel} ");
                    do
                    {
                        if (continueFromNumber2 == 0)
                        {
                            addNumbersList = new List<int>();
                        }
                        do
                        {
                            continueFromNumber2++;
                            IInputDialogResult result;
                            while (true)
                            {
                                result = _vm.ShowInputDialog($"Введите {continueFromNumber2} дополнительное число (от 1 до {lotteryInfoFromConfig.AdditionalNumbersMaxValue})\n{(addNumbersList.Count > 0 ? $"Выбранные числа: {string.Join<int>(", ", addNumbersList.ToArray())}" : "")}", InputDialogTypes.NumberInput);
                                if (result == null)
                                {
                                    // As with main numbers, closing the first prompt on an empty
                                    // list ends input, and the empty check below then aborts.
                                    if (addNumbersList.Count == 0)
                                    {
                                        break;
                                    }

                                    int lastNumber = addNumbersList.Last();
                                    bool? dialog = _vm.ShowYesNoCancelPopup($"Лотерея", $"Удалить последнее введенное число - {lastNumber}?\n Да - удалить число\n Нет - оставить текущий набор чисел и продолжить регистрацию лотереи\n Отмена - продолжить заполнять список чисел");
                                    if (!dialog.HasValue)
                                    {
                                        continue;
                                    }
                                    else if (dialog.Value)
                                    {
                                        // Removing the last number steps the position back by one,
                                        // so the next prompt repeats that position.
                                        addNumbersList.Remove(addNumbersList.Last());
                                        continueFromNumber2--;
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (addNumbersList.Contains((result as NumberInputDialogResult).Number))
                                {
                                    _vm.ShowErrorPopup("Число уже добавлено в массив.");

                                    continue;
                                }
                                else if ((result as NumberInputDialogResult).Number > 0 && (result as NumberInputDialogResult).Number <= lotteryInfoFromConfig.AdditionalNumbersMaxValue)
                                {
                                    break;
                                }
                                else
                                {
                                    _vm.ShowErrorPopup($"Число должно быть в диапазоне от 1 до {lotteryInfoFromConfig.AdditionalNumbersMaxValue}.");
                                }
                            }

                            if (result == null)
                            {
                                break;
                            }

                            addNumbersList.Add((result as NumberInputDialogResult).Number);
                            // Here the price combines both sets: C(main count, MainNumbersMin) ×
                            // C(additional count, AddNumbersMin) × MinPrice. With main numbers at
                            // their minimum and AddNumbersMin 1, one additional number gives 1 ×
                            // MinPrice and two give 2 × MinPrice.
                            if (selectedProduct.AddNumbersMin != 0 && addNumbersList.Count == selectedProduct.AddNumbersMin && selectedProduct.AddNumbersMin != selectedProduct.AddNumbersMax)
                            {
                                _vm.ShowOkPopup($"Числовая лотерея", $"Каждое следующее число будет увеличивать стоимость билета, пропорционально их количеству." +
                                                                      $"\nТекущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, addNumbersList.Count, selectedProduct.AddNumbersMin, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб" +
                                                                      $"\nБудущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, addNumbersList.Count + 1, selectedProduct.AddNumbersMin, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб");
                            }

                            else if (selectedProduct.AddNumbersMin != 0 && addNumbersList.Count > selectedProduct.AddNumbersMin && selectedProduct.AddNumbersMin != selectedProduct.AddNumbersMax)
                            {
                                _vm.ShowOkPopup($"Числовая лотерея", $"\nТекущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, addNumbersList.Count, selectedProduct.AddNumbersMin, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб" +
                                                                      $"\nБудущая стоимость билета: {GetNumberETicketPrice(numbersList.Count, selectedProduct.MainNumbersMin, addNumbersList.Count + 1, selectedProduct.AddNumbersMin, selectedProduct.MinPrice) * selectedProduct.MinPrice} руб");
                            }
                        }
                        while (continueFromNumber2 < selectedProduct.AddNumbersMax);
                        if (addNumbersList.Count != 0)
                        {
                            _vm.ShowOkPopup("Выбранные дополнительные числа", string.Join<int>(", ", addNumbersList.ToArray()));
                        }
                        else
                        {
                            // An empty additional list aborts the request even though main numbers
                            // were entered.
                            return false;
                        }

                        // Same three-way shortfall dialog as for main numbers, applied to the
                        // additional list.
                        if (addNumbersList.Count < selectedProduct.AddNumbersMin)
                        {
                            bool? dialog = _vm.ShowYesNoCancelPopup($"Числовая лотерея", $"Текущее кол-во чисел в массиве {addNumbersList.Count}, а должно быть {(selectedProduct.AddNumbersMin == selectedProduct.AddNumbersMax ? selectedProduct.AddNumbersMin.ToString() : $"{selectedProduct.AddNumbersMin}-{selectedProduct.AddNumbersMax}")} . Ввести числа по новой? " +
                                                                                          "\nДа - повторно ввести массив чисел" +
                                                                                          "\nНет - продолжить ввод чисел в текущий массив" +
                                                                                          "\nОтмена - сгенерировать случайный массив чисел");
                            if (!dialog.HasValue)
                            {
                                // Cancel here regenerates only the additional numbers; the main
                                // numbers already entered stay.
                                isAutoGenerate = true;
                                break;
                            }
                            else if (dialog.Value)
                            {
                                continueFromNumber2 = 0;
                            }
                            else
                            {
                                continueFromNumber2 = addNumbersList.Count;
                            }
                        }
                    }
                    while (addNumbersList.Count < selectedProduct.AddNumbersMin);
                }

                // Also true when the cashier chose generation at the start, in which case both
                // lists are generated.
                if (isAutoGenerate)
                {
                    addNumbersList = new List<int>();
                    // Generates exactly AddNumbersMin distinct values from 1 to
                    // AdditionalNumbersMaxValue.
                    for (int i = 0; i < selectedProduct.AddNumbersMin; i++)
                    {
                        var random = new Random();
                        int number = 0;
                        do
                        {
                            number = random.Next(1, lotteryInfoFromConfig.AdditionalNumbersMaxValue + 1);
                        }
                        while (addNumbersList.Contains(number));
                        addNumbersList.Add(number);
                    }
                    _vm.ShowOkPopup($"Сгенерированные дополнительные числа", string.Join<int>(", ", addNumbersList.ToArray()));
                }
            }

            // The draw number is the one carried by the product chosen in TrySelectProduct.
            validateTiketRequest = new NumericValidateCombinationRequest(selectedProduct.ProductCode, selectedProduct.DrawNumber, numbersList, addNumbersList);
            return true;
        }

        /// <summary>
        /// Получение массива любимых чисел
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="intsList"></param>
        /// <param name="numaberName"></param>
        /// <param name="numbersName"></param>
        /// <param name="maxValue"></param>
        /// <param name="maxListCount"></param>
        /// <param name="continueFromNumber"></param>
        /// <returns></returns>
        private static bool TryGetFavoriteNumbersList(IViewManager vm, ref List<int> intsList, string numaberName, string numbersName, int maxValue, int maxListCount, int continueFromNumber = 0)
        {
            // A start of 0 replaces the caller's list through the ref parameter; a positive value
            // keeps appending to it.
            if (continueFromNumber == 0)
            {
                intsList = new List<int>();
            }
            do
            {
                continueFromNumber++;
                IInputDialogResult result;
                while (true)
                {
                    // numaberName and numbersName go right after the position number and into the
                    // final title, so they carry their own leading space.
                    result = vm.ShowInputDialog($"Введите {continueFromNumber}{numaberName} число (от 1 до {maxValue})\n{(intsList.Count > 0 ? $"Выбранные числа: {string.Join<int>(", ", intsList.ToArray())}" : "")}", InputDialogTypes.NumberInput);
                    if (result == null)
                    {
                        if (intsList.Count == 0)
                        {
                            break;
                        }

                        int lastNumber = intsList.Last();
                        bool? dialog = vm.ShowYesNoCancelPopup($"Лотерея", $"Удалить последнее введенное число - {lastNumber}?\n Да - удалить число\n Нет - оставить текущий набор чисел и продолжить регистрацию лотереи\n Отмена - продолжить заполнять список чисел");
                        // Cancel shows the prompt again, Yes removes the last number and steps
                        // back a position, and No ends input with the list as it is.
                        if (!dialog.HasValue)
                        {
                            continue;
                        }
                        else if (dialog.Value)
                        {
                            intsList.Remove(intsList.Last());
                            continueFromNumber--;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (intsList.Contains((result as NumberInputDialogResult).Number))
                    {
                        vm.ShowErrorPopup("Число уже добавлено в массив.");

                        continue;
                    }
                    else if ((result as NumberInputDialogResult).Number > 0 && (result as NumberInputDialogResult).Number <= maxValue)
                    {
                        break;
                    }
                    else
                    {
                        vm.ShowErrorPopup($"Число должно быть в диапазоне от 1 до {maxValue}.");
                    }
                }

                if (result == null)
                {
                    break;
                }

                // The loop ends after maxListCount numbers or when the cashier ends input.
                intsList.Add((result as NumberInputDialogResult).Number);
            }
            while (continueFromNumber < maxListCount);

            // Returns true with at least one number. An empty list returns false, and the caller
            // abandons the sale.
            if (intsList.Count != 0)
            {
                vm.ShowOkPopup($"Выбранные{numbersName} числа", string.Join<int>(", ", intsList.ToArray()));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Получение списка продуктов
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="lotteryTypeName"></param>
        /// <param name="product"></param>
        /// <param name="allProducts"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        private static bool TrySelectProduct(IViewManager _vm, LotteryTypeName lotteryTypeName, out ProductInfoBase product, bool allProducts = false, string productCode = "")
        {
            product = null;
            // Products are requested by the enum name of the lottery type.
            var products = _apiClient.GetProductsList(new LotteryType(lotteryTypeName.ToString()));
            if (products == null || products.Count <= 0)
            {
                _vm.ShowErrorPopup($"Не удалось получить данные для отображения");
                return false;
            }
            if (!allProducts)
            {
                // Unless allProducts is set, products without a draw number are dropped; if none
                // remain, the cashier sees the same error as for an empty list.
                products = products.Where(x => !string.IsNullOrEmpty(x.DrawNumber)).ToList();
                if (products.Count <= 0)
                {
                    _vm.ShowErrorPopup($"Не удалось получить данные для отображения");
                    return false;
                }
            }

            // An empty productCode shows a chooser over the product names. A code instead selects
            // the first matching product, with no popup if none matches.
            if (string.IsNullOrEmpty(productCode))
            {
                int choice = ShowChooserPopup(_vm, products.Select(x => x.ProductName).ToList(), lotteryTypeName.GetDescription());
                if (choice == -1)
                {
                    return false;
                }
                else
                {
                    // The chooser index is used directly as a position in the filtered list.
                    product = products[choice];
                    return true;
                }
            }
            else
            {
                product = products.FirstOrDefault(x => x.ProductCode == productCode);
                return product != null;
            }
        }

        /// <summary>
        /// Получение информации по продукту
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="ticketNumber"></param>
        /// <param name="productCode"></param>
        /// <param name="product"></param>
        /// <param name="lotteryTypeName"></param>
        /// <param name="curLotteryTypeName"></param>
        /// <returns></returns>
        public static bool TryGetProduct(IViewManager _vm, string ticketNumber, string productCode, out ProductInfoBase product, out LotteryTypeName lotteryTypeName, LotteryTypeName curLotteryTypeName = LotteryTypeName.NONE)
        {
            // The service finds the product from the ticket number and the product code.
            product = _apiClient.GetProduct(ticketNumber, productCode);
            if (product?.Draws?.Count() > 0)
            {
                // The first draw in the list supplies the draw date and draw number that sale and
                // registration use later.
                product.DrawDate = product.Draws.First().DrawDate;
                product.DrawNumber = product.Draws.First().DrawNumber;
            }

            // A null product gives NONE. A product whose type string maps to NONE is refused as
            // unsupported.
            lotteryTypeName = product == null ? LotteryTypeName.NONE : product.ProductType.GetEnumValue<LotteryTypeName>();
            if (product != null && lotteryTypeName == LotteryTypeName.NONE)
            {
                _vm.ShowErrorPopup($"Запрос вернул неподдерживаемый тип продукта \"{product.ProductType}\"");
                PluginContext.Log.Warn($"Query returned unsupported product type \"{product.ProductType}\"");
                return false;
            }
            if (product != null)
            {
                // curLotteryTypeName NONE, the default, accepts any supported type; any other
                // value must match exactly.
                if (curLotteryTypeName != LotteryTypeName.NONE && curLotteryTypeName != lotteryTypeName)
                {
                    _vm.ShowErrorPopup($"Тип лотереи не соответствует выбранному разделу");
                    PluginContext.Log.Warn($"Lottery type {lotteryTypeName} does not match the selected section {curLotteryTypeName}");
                    return false;
                }
                return true;
            }
            else
            {
                _vm.ShowErrorPopup($"Не удалось найти продукт по билету \"{ticketNumber}\"");
                PluginContext.Log.Warn($"Unable to find product by ticketNumber \"{ticketNumber}\"");
                return false;
            }
        }

        /// <summary>
        /// Отображение выбора продукта
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="buttons"></param>
        /// <param name="caption"></param>
        /// <returns></returns>
        public static int ShowChooserPopup(IViewManager _vm, List<string> buttons, string caption)
        {
            // -1 is passed as the preselected index. Callers treat a -1 result as a closed
            // chooser.
            int result = _vm.ShowChooserPopup(caption, buttons, -1, ButtonWidth.WIDE);
            PluginContext.Log.Info(result.ToString());
            return result;
        }

        /// <summary>
        /// Отображение информации о выигрыше
        /// </summary>
        /// <param name="_vm"></param>
        /// <param name="validatedTicket"></param>
        /// <param name="selectedProduct"></param>
        private static void ShowVerifyWinPopupAndPrintCheque(IViewManager _vm, VerifyInstantTicketWinResponse validatedTicket, ProductInfoBase selectedProduct, bool isPayed = false)
        {
            PluginContext.Log.Info("Ticket: \n " + JsonConvert.SerializeObject(validatedTicket, Formatting.Indented));

            // The cheque is printed for every result, winning or not, before the popup appears.
            PrintHelper.PrintInstantLotteryCheque(selectedProduct, validatedTicket, isPayed);
            // An unpaid win gets a payout prompt when the prize is within PrizeMaxValue, or a note
            // that no payout is due here when it is above. A paid win and a losing ticket each get
            // their own message. Passing isPayed as true sends a win to the paid-earlier message.
            if (validatedTicket.TicketStatus == "WIN" && validatedTicket.PayStatus == "NOT_PAYED" && !isPayed)
            {
                // A prize equal to the limit counts as payable, the same as the check in
                // WinningRegistration.
                if (validatedTicket.TicketPrize <= Settings.Default.PrizeMaxValue)
                {
                    _vm.ShowOkPopup($"Результат проверки билета.", $"Билет ВЫИГРЫШНЫЙ!!!\nНеобходимо произвести выплату {validatedTicket.TicketPrize} руб");

                }
                else
                {
                    _vm.ShowOkPopup($"Результат проверки билета.", $"Билет ВЫИГРЫШНЫЙ!!!\nВыплата не требуется, сумма приза ({validatedTicket.TicketPrize} руб) больше {Settings.Default.PrizeMaxValue} руб");
                }
                PluginContext.Log.Info("WINNING ticket \n" + JsonConvert.SerializeObject(validatedTicket));
            }
            else if (validatedTicket.TicketStatus == "WIN")
            {
                PluginContext.Log.Info("Ticket payout was previously registered: \n" + JsonConvert.SerializeObject(validatedTicket));
                _vm.ShowOkPopup($"Результат проверки билета.", $"Выплата приза по билету производилась ранее.");
            }
            else
            {
                PluginContext.Log.Info("Not a winning ticket\r\n: \n" + JsonConvert.SerializeObject(validatedTicket));
                _vm.ShowOkPopup($"Результат проверки билета.", $"Билет не выигрышный.");
            }

        }

        /// <summary>
        /// Расчет комбинаций билета
        /// </summary>
        /// <param name="n"></param>
        /// <param name="m"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="minPrice"></param>
        /// <returns></returns>
        private static decimal GetNumberETicketPrice(int n, int m, int x, int y, decimal minPrice)
        {
            // Computes C(n, m) × C(x, y) in long integer arithmetic, evaluated left to right. The
            // division by (x−y)!·y! is exact because the product before it is a whole number. For
            // n=6, m=5, x=2, y=1: 720 / (1·120) = 6, times 2 = 12, divided by 1·1 gives 12.
            // Callers multiply the result by MinPrice.
            return Factorial(n) / (Factorial(n - m) * Factorial(m)) * Factorial(x) / (Factorial(x - y) * Factorial(y));
        }

        private static long Factorial(int number)
        {
            long result = 1;
            // Returns 1 for zero, and also for any negative input because the loop then never
            // runs. 5 gives 1·2·3·4·5 = 120.
            if (number != 0)
            {
                for (int i = 1; i <= number; i++)
                {
                    result *= i;
                }
            }

            return result;
        }

        #endregion
    }
}
