/*
 * Wraps a lottery partner HTTPS API in typed calls for bingo, numeric and instant games, plus
 * shared product and draw lookups. Each public method serializes its request DTO to JSON with
 * Newtonsoft, passes it with a relative path to TrySendRequest, and on success deserializes the
 * response body into the matching response DTO. Failure is reported as null or false, and the
 * reason is left in the static LastRequestError, which every request clears first and which all
 * instances share. Every request presents one client certificate, loaded once from the plugin's
 * certificate file, and reads base URL, timeout and logging switches from Settings.Default.
 */
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.Bingo;

using LormeDor.Front.VelvoLia.Models.DTOs.Instant;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Request;
using LormeDor.Front.VelvoLia.Models.DTOs.Instant.Response;

using LormeDor.Front.VelvoLia.Models.DTOs.Common;
using LormeDor.Front.VelvoLia.Models.DTOs.Numeric;
using LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests;
using LormeDor.Front.VelvoLia.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace LormeDor.Front.VelvoLia.Models.ApiClients
{
    public class VelvoLiaApiClient
    {
        /// <summary>
        /// Holds the message of the most recent failed request. Each TrySendRequest clears it
        /// first, so read it right after the call that returned null or false, before another
        /// request overwrites it.
        /// </summary>
        public static string LastRequestError = string.Empty;

        private static readonly string _certPass = Settings.Default.CertificatePass;
        /// <summary>
        /// Static initializers run once and in order, so _certPass is read before the certificate
        /// is built. If the certificate file cannot be opened, the type initializer throws and
        /// every later use of this class fails with TypeInitializationException.
        /// </summary>
        private static X509Certificate2 _certificate = new X509Certificate2(VelvoLiaPlugin.SSLCertFileFullName, string.IsNullOrEmpty(_certPass) ? "CERTIFICATE_PASSWORD_PLACEHOLDER" : _certPass);

        private bool TrySendRequest(string additionalUrl, out string response, string json = "", string method = "")
        {
            // The out parameter must be assigned on every path, so the failure branches return
            // with an empty response.
            response = string.Empty;
            LastRequestError = string.Empty;
            try
            {
                // ServicePointManager settings are process-wide. These lines change Expect-100
                // behaviour, TLS version and server certificate validation for every
                // HttpWebRequest in the host process, not only this client's. The callback accepts
                // a server certificate only when no SSL policy error was reported.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                  (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                );

                // The base setting and the relative path are joined with no separator, and the
                // paths below have no leading slash, so the base URL needs its own trailing slash
                // for them to join correctly.
                string url = Settings.Default.ApiBaseUrl + additionalUrl;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                                
                request.ClientCertificates.Add(_certificate);
                // An explicit method always wins. Otherwise a request without a body is a GET and
                // one with a body is a POST. GetProduct and GetDrawInfo pass "POST" with empty
                // json, so they POST with query parameters and no body.
                if (string.IsNullOrEmpty(method))
                {
                    if (string.IsNullOrEmpty(json))
                    {
                        request.Method = "GET";
                    }
                    else
                    {
                        request.Method = "POST";
                    }
                }
                else
                {
                    request.Method = method;
                }
                // RequestTimeout is read as seconds and converted to milliseconds; a setting of 30
                // gives 30000. An expired timeout surfaces as a WebException, which is handled
                // below.
                request.Timeout = 1000 * Settings.Default.RequestTimeout;
                request.ContentType = "application/json";
                // With full logging on, the method, URL, JSON body and raw response all go to the
                // plugin log.
                if (Settings.Default.FullLogging)
                {
                    PluginContext.Log.Info("Request(" + request.Method.ToUpper() + "): " + url);
                }

                HttpWebResponse httpResponse;

                if (!string.IsNullOrEmpty(json))
                {
                    if (Settings.Default.FullLogging)
                    {
                        PluginContext.Log.Info("Json:\n" + json);
                    }
                    // The body is sent as UTF-8. The using block closes the request stream, which
                    // has to happen before GetResponse is called.
                    byte[] postBytes = Encoding.UTF8.GetBytes(json);

                    using (var postStream = request.GetRequestStream())
                    {
                        postStream.Write(postBytes, 0, postBytes.Length);
                    }
                }

                // GetResponse throws WebException for non-success HTTP status codes, so reaching
                // the read below means the server answered with a success status.
                httpResponse = (HttpWebResponse)request.GetResponse();
                using (var reader = new StreamReader(httpResponse.GetResponseStream())) response = reader.ReadToEnd();
                if (Settings.Default.FullLogging)
                {
                    PluginContext.Log.Info("Response:\n" + response);
                }
                return true;
            }
            catch (WebException webex)
            {
                // On an HTTP error the server's body is read as JSON with a Message field, and
                // that message becomes the error text.
                string responseStr = string.Empty;
                try
                {
                    // When the exception carries no response, as on a timeout or a connection or
                    // TLS failure, this line throws and the inner catch falls back to the
                    // exception's own message. The same fallback covers a body that is not valid
                    // JSON.
                    using (var stream = ((HttpWebResponse)webex.Response).GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            responseStr = responseStr + reader.ReadToEnd();
                        }
                    }
                    if (!string.IsNullOrEmpty(responseStr))
                    {
                        var responseObj = JsonConvert.DeserializeObject<WebExceptionInfo>(responseStr);
                        responseStr = responseObj.Message;
                    }
                    else
                    {

                        responseStr = webex.Message;
                    }
                }
                catch (Exception)
                {
                    responseStr = webex.Message;
                }
                // The error is both stored for the caller and written to the log.
                LastRequestError = responseStr;
                PluginContext.Log.Error(responseStr);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure lands here, for example a malformed URL rejected by the Uri
                // constructor.
                LastRequestError = ex.Message;
                PluginContext.Log.Error(ex.Message);
                return false;
            }
        }

        public bool CheckSalePlace()
        {
            string response;
            // Sent as a GET because there is no body. Any success status counts as a valid sale
            // place, and the response body is ignored.
            if (TrySendRequest("api/v1/salesPoints?salePlaceInfo=" + Settings.Default.SalePlace, out response))
            {
                return true;
            }
            return false;
        }

        public List<ProductInfoBase> GetProductsList(LotteryType lotteryType)
        {
            // LotteryType serializes to productType plus a productStatus that is always ACTIVATED.
            // The non-empty body makes this a POST.
            string json = JsonConvert.SerializeObject(lotteryType, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/partners/getProductList", out response, json, ""))
            {
                // Only TrySendRequest catches exceptions, so a success body that does not parse
                // into the expected type throws out of this method. The same holds for every
                // deserializing method below.
                return JsonConvert.DeserializeObject< List<ProductInfoBase>>(response);
            }
            return null;
        }

        public ProductInfoBase GetProduct(string ticketNumber, string productCode)
        {
            string response;
            // Product code and ticket number are placed in the query string exactly as given.
            if (TrySendRequest($"api/v1/partners/getProduct?productCode={productCode}&ticketNumber={ticketNumber}", out response, "", "POST"))
            {
                return JsonConvert.DeserializeObject<ProductInfoBase>(response);
            }
            return null;
        }

        #region bingo

        /// <summary>
        /// Получение билетов для сканирования
        /// </summary>
        public BingoTicketsResponse GetBingoTicketsList(string productCode, List<int> favoriteNumbers = null)
        {
            // favoriteNumbers may be omitted, in which case null is handed to the request
            // constructor.
            var json = JsonConvert.SerializeObject(new BingoTicketRequest(productCode, favoriteNumbers), Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/bingoGetTicket", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoTicketsResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Проверка и авторизация билета при сканировании
        /// </summary>
        public BingoValidateTiketResponse CheckBingoTicket(BingoValidateTicketRequest validateTicketRequest)
        {
            string json = JsonConvert.SerializeObject(validateTicketRequest, Formatting.Indented);
            string response;
            // CheckInstantTicket posts to the same validateTicket path; only the request and
            // response types differ.
            if (TrySendRequest("api/v1/lottery/validateTicket", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoValidateTiketResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Резервирование билета
        /// </summary>
        public BingoReserveTicketResponse ReserveBingoTicket(string drawNumber, BingoValidateTicketRequest ticket, string phone)
        {
            // The reservation is built from the validated ticket's product code and number plus
            // the draw number and phone, so ticket must not be null.
            var json = JsonConvert.SerializeObject(new BingoReserveTicketRequest(ticket.ProductCode, phone, ticket.TicketNumber, drawNumber), Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/reserveTicket", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoReserveTicketResponse>(response);
            }
            return null;
        }


        /// <summary>
        /// Отмена резервирования билета
        /// </summary>
        public bool CancelReserveBingoTicket(string productCode, string ticketNumber, string phone)
        {
            var json = JsonConvert.SerializeObject(new BingoCancelReserveTicketRequest(productCode, phone, ticketNumber), Formatting.Indented);
            string response;
            // Only the success flag is returned, and the response body is discarded.
            return TrySendRequest("api/v1/lottery/reserveTicketCancel", out response, json, "");
        }

        /// <summary>
        /// Регистрация продажи билета
        /// </summary>
        public BingoRegisterTicketResponse RegisterBingoTicket(BingoRegisterTicketRequest bingoRegisterTicketRequest)
        {
            var json = JsonConvert.SerializeObject(bingoRegisterTicketRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/user/registerBingoTicket/receiptMessage", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoRegisterTicketResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Отмена регистрации продажи билета
        /// </summary>
        public bool CancelRegisterBingoTicket(IRegisterRequest registerRequest, string ticketNumber)
        {
            // The cancellation reuses the operation id and sale place of the original
            // registration. CancelRegisterTiketRequest derives the product code from the ticket
            // number.
            var json = JsonConvert.SerializeObject(new CancelRegisterTiketRequest(registerRequest, ticketNumber), Formatting.Indented);
            string response;
            return TrySendRequest("api/v1/user/registerTicketCancel", out response, json, "");
        }


        /// <summary>
        /// Проверка билета "Балкан Биинго"
        /// </summary>
        public BingoValidateResponse CheckBingoCopoun(BingoValidateCouponRequest bingoValidateCouponRequest)
        {
            var json = JsonConvert.SerializeObject(bingoValidateCouponRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/bingoValidateCoupon", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoValidateResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Регистрация билета "Балкан Биинго"
        /// </summary>
        public BingoRegisterCouponResponse RegisterBingoCoupon(BingoRegisterCouponRequest bingoRegisterCouponRequest)
        {
            var json = JsonConvert.SerializeObject(bingoRegisterCouponRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/user/registerBingoCoupon", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<BingoRegisterCouponResponse>(response);
            }
            return null;
        }

        #endregion

        #region numeric

        /// <summary>
        /// Проверка купона НЛ
        /// </summary>
        public NumericValidateCouponResponse CheckNumericCopoun(NumericValidateCouponRequest numericValidateCouponRequest)
        {
            var json = JsonConvert.SerializeObject(numericValidateCouponRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/numericValidateCoupon", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<NumericValidateCouponResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Проверка комбинации НЛ
        /// </summary>
        public NumericValidateCombinationResponse CheckNumericCombination(NumericValidateCombinationRequest numericValidateCombinationRequest)
        {
            var json = JsonConvert.SerializeObject(numericValidateCombinationRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/numericValidateCombination", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<NumericValidateCombinationResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Регистрация купона НЛ
        /// </summary>
        public NumericRegisterResponse RegisterNumeric(NumericRegisterRequest numericRegisterRequest)
        {
            var json = JsonConvert.SerializeObject(numericRegisterRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/user/registerNumericTicket/receiptMessage", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<NumericRegisterResponse>(response);
            }
            return null;
        }


        #endregion
        #region instant

        /// <summary>
        /// Проверка и авторизация билета при сканировании инстант
        /// </summary>
        public InstantValidateTiketResponse CheckInstantTicket(InstantValidateTicketRequest validateTicketRequest)
        {
            string json = JsonConvert.SerializeObject(validateTicketRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/validateTicket", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<InstantValidateTiketResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Регистрация продажи билета инстант
        /// </summary>
        public InstantRegisterTicketResponse RegisterInstantTicket(InstantRegisterTicketRequest instantRegisterTicketRequest)
        {
            var json = JsonConvert.SerializeObject(instantRegisterTicketRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/user/registerInstantTicket", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<InstantRegisterTicketResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Запрос инф. о дополнительной выплате инстант
        /// </summary>
        public VerifyInstantTicketWinResponse VerifyInstantTicketWin(VerifyInstantTicketWinRequest verifyInstantTicketWinRequest)
        {
            var json = JsonConvert.SerializeObject(verifyInstantTicketWinRequest, Formatting.Indented);
            string response;
            if (TrySendRequest("api/v1/lottery/verifyInstantTicketWin", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<VerifyInstantTicketWinResponse>(response);
            }
            return null;
        }

        /// <summary>
        /// Регистрация выплаты инстант
        /// </summary>
        public RegisterWinResponse RegisterInstantTicketWIN(RegisterWinRequest registerWinRequest)
        {
            var json = JsonConvert.SerializeObject(registerWinRequest, Formatting.Indented);
            string response;

            // A failed payout registration returns null, and the server's reason is left in
            // LastRequestError.
            if (TrySendRequest("api/v1/lottery/registerWin", out response, json, ""))
            {
                return JsonConvert.DeserializeObject<RegisterWinResponse>(response);
            }
            return null;
        }
        #endregion



        #region common

        public DrawDetails GetDrawInfo(string productCode, string drawNumber)
        {
            string response;
            // Like GetProduct, this posts with query parameters and an empty body.
            if (TrySendRequest($"api/v1/partners/getDrawDetails?productCode={productCode}&drawNumber={drawNumber}", out response, "", "POST"))
            {
                return JsonConvert.DeserializeObject<DrawDetails>(response);
            }
            return null;
        }



        #endregion
    }
}
