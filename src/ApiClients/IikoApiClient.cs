/*
 * Talks to the iiko server's resto API over HTTP to read the product nomenclature and to create,
 * rename and restore product groups and products. Every public method opens a session with Auth,
 * which stores the returned token in _token. It then sends its requests through TrySendRequest
 * with that token as a "key" cookie, and ends with LogOut, which clears the token. TrySendRequest
 * builds each request from settings, hands the body back through an out parameter and records a
 * readable error text in the static LastRequestError. JSON bodies are written and read with
 * Newtonsoft.Json.
 */
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.iiko;
using LormeDor.Front.VelvoLia.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace LormeDor.Front.VelvoLia.Models.ApiClients
{
    public class IikoApiClient
    {
        /// <summary>
        /// Session key taken from the auth response; it is empty before Auth and after LogOut, and
        /// stays empty when authentication fails, so later requests then carry an empty key cookie.
        /// </summary>
        private string _token = string.Empty;

        #region Common

        /// <summary>
        /// Returns true with the body in response only when GetResponse succeeds; on any failure it
        /// returns false, leaves response empty and stores the error text in LastRequestError,
        /// which every call clears first. An explicit method wins; otherwise a non-empty json picks
        /// POST over GET.
        /// </summary>
        private bool TrySendRequest(string additionalUrl, out string response, string json = "", string method = "", Cookie cookies = null)
        {
            response = string.Empty;
            LastRequestError = string.Empty;
            try
            {
                // These ServicePointManager settings are process-wide and are re-applied on each
                // call: TLS 1.2 only, and a server certificate is accepted only when the platform
                // reports no SSL policy errors.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(
                    (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    }
                );

                var url = Settings.Default.IikoServerUrl + additionalUrl;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));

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
                if (cookies != null)
                {
                    // The cookie is registered against the server base address from settings, the
                    // same host every request goes to.
                    var uri = new Uri(Settings.Default.IikoServerUrl);
                    request.CookieContainer = new CookieContainer();
                    request.CookieContainer.Add(uri, cookies);
                }
                // RequestTimeout is in seconds, e.g. 30 gives 30000 ms.
                request.Timeout = 1000 * Settings.Default.RequestTimeout;
                request.ContentType = "application/json";

                if (Settings.Default.FullLogging)
                {
                    // Only the part before '?' is logged, so query values such as the login,
                    // password hash and key stay out of the log.
                    PluginContext.Log.Info("Request(" + request.Method.ToUpper() + "): " + url.Split('?')[0]);
                }

                if (!string.IsNullOrEmpty(json))
                {
                    if (Settings.Default.FullLogging)
                    {
                        PluginContext.Log.Info("Json:\n" + json);
                    }
                    var data = Encoding.UTF8.GetBytes(json);

                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }

                // GetResponse throws WebException for error statuses and network failures, which
                // sends them to the catch below.
                var httpResponse = (HttpWebResponse)request.GetResponse();
                using (var reader = new StreamReader(httpResponse.GetResponseStream())) response = reader.ReadToEnd();
                if (Settings.Default.FullLogging)
                {
                    PluginContext.Log.Info("Response:\n" + response);
                }                

                return true;
            }
            catch (WebException ex)
            {
                var respString = string.Empty;
                try
                {
                    
                    // ex.Response is null when no response arrived, e.g. on a timeout; that
                    // exception, like a body that isn't WebExceptionInfo JSON, lands in the inner
                    // catch and ex.Message is used instead.
                    using (var stream = ((HttpWebResponse)ex.Response).GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        respString += reader.ReadToEnd();
                    }
                    if (!string.IsNullOrEmpty(respString))
                    {
                        respString = JsonConvert.DeserializeObject<WebExceptionInfo>(respString).Message;
                    }
                    else
                    {
                        respString = ex.Message;
                    }
                }
                catch (Exception)
                {
                    respString = ex.Message;
                }
                // The text is both kept for callers and logged; false tells the caller that
                // response is empty.
                LastRequestError = respString;
                PluginContext.Log.Error(respString);
                return false;
            }
            catch (Exception ex)
            {
                LastRequestError = ex.Message;
                PluginContext.Log.Error(ex.Message);
                return false;
            }
        }

        private void Auth()
        {
            // Login and password hash travel in the query string, and the plain response body is
            // taken whole as the token.
            if (TrySendRequest("/resto/api/auth?login=" + Settings.Default.IikoLogin + "&pass=" + Settings.Default.IikoPassHash, out string response))
            {
                this._token = response;
            }
        }

        private void LogOut()
        {            
            // The token is cleared whether or not the logout request succeeds, and because this is
            // itself a request it overwrites LastRequestError.
            TrySendRequest("/resto/api/logout?key=" + _token, out string response);
            this._token = string.Empty;
        }

        #endregion

        #region Nomenclature

        /// <summary>
        /// Static, so every instance shares it and each request overwrites it; after a public
        /// method returns it reflects the closing logout request rather than the main call.
        /// </summary>
        public static string LastRequestError = string.Empty;

        /// <summary>
        /// All three reads share one session opened before them and closed after; a list that fails
        /// to load comes back as null while the others are still returned.
        /// </summary>
        public (List<IikoEntity> products, List<IikoEntity> groups, List<IikoEntity> unitsMeasure) GetNomenclature()
        {
            Auth();
            var products = GetProducts();
            var groups = GetProductGroups();
            var unitMeasure = GetMeasureUnit();
            LogOut();

            return (products, groups, unitMeasure);
        }

        private List<IikoEntity> GetProductGroups()
        {
            if (TrySendRequest("/resto/api/v2/entities/products/group/list?includeDeleted=true", out string response, "", "", new Cookie("key", _token)))
            {
                return JsonConvert.DeserializeObject<List<IikoEntity>>(response);
            }
            return null;
        }

        public IikoEntity AddGroup(string name)
        {
            IikoEntity result = null;
            Auth();
            
            var json = JsonConvert.SerializeObject(new IikoEntity() { Name = name});

            if (TrySendRequest("/resto/api/v2/entities/products/group/save", out string response, json, "", new Cookie("key", _token)))
            {
                // The saved entity arrives wrapped in the Response field of the result and is
                // deserialized a second time; an ERROR result carries none and gives null.
                var postResult = JsonConvert.DeserializeObject<PostResponseResult>(response);
                if (postResult.Response != null)
                    result = JsonConvert.DeserializeObject<IikoEntity>(postResult.Response.ToString());
            }
            LogOut();
            return result;
        }

        /// <summary>
        /// Sends only Id, Num and the name with "_deleted" appended, e.g. "Drinks" becomes
        /// "Drinks_deleted"; true only means the request succeeded, because the body is not
        /// inspected.
        /// </summary>
        public bool RenameDeletedGroup(IikoEntity group)
        {
            bool result = false;
            Auth();

            var json = JsonConvert.SerializeObject(new IikoEntity() { Id = group.Id, Name = group.Name + "_deleted", Num = group.Num });

            if (TrySendRequest("/resto/api/v2/entities/products/group/update", out string response, json, "", new Cookie("key", _token)))
            {
                result = true;
            }
            LogOut();
            return result;
        }

        private List<IikoEntity> GetProducts()
        {
            if (TrySendRequest("/resto/api/v2/entities/products/list?includeDeleted=true", out string response, "", "", new Cookie("key", _token)))
            { 
                return JsonConvert.DeserializeObject<List<IikoEntity>>(response);
            }
            return null;
        }

        private List<IikoEntity> GetMeasureUnit()
        {
            if (TrySendRequest("/resto/api/v2/entities/list?rootType=MeasureUnit", out string response, "", "", new Cookie("key", _token)))
            {
                return JsonConvert.DeserializeObject<List<IikoEntity>>(response);
            }
            return null;
        }

        /// <summary>
        /// The new product is placed under groupId with mainUnit as its unit and type "GOODS"
        /// unless given; the saved entity is read back from the Response field as in AddGroup, so
        /// the result is null on any failure.
        /// </summary>
        public IikoEntity AddProduct(string name, Guid groupId, Guid mainUnit, string type = "GOODS")
        {
            IikoEntity result = null;
            Auth();

            var json = JsonConvert.SerializeObject(new IikoEntity() { Name = name, Parent = groupId, Type = type, MainUnit = mainUnit});

            if (TrySendRequest("/resto/api/v2/entities/products/save", out string response, json, "", new Cookie("key", _token)))
            {
                var postResult = JsonConvert.DeserializeObject<PostResponseResult>(response);
                if (postResult.Response != null)
                    result = JsonConvert.DeserializeObject<IikoEntity>(postResult.Response.ToString());
            }

            LogOut();
            return result;
        }

        /// <summary>
        /// Returns null both after a successful restore and when the request itself fails; a list
        /// comes back only when the server replies with Result "ERROR", so null alone doesn't show
        /// the products were restored.
        /// </summary>
        public List<ErrorsList> RestoreProducts(List<IikoEntity> products)
        {
            List<ErrorsList> result = null;
            Auth();

            var restoreRequest = new RestoreProductRequest();
            foreach(var product in products)
            {
                // Only the ids are sent; the names and other fields of the passed entities are not
                // used.
                restoreRequest.Items.Add(new IikoEntity() { Id = product.Id });
            }
            var json = JsonConvert.SerializeObject(restoreRequest);
            if (TrySendRequest("/resto/api/v2/entities/products/restore", out string response, json, "", new Cookie("key", _token)))
            {
                var postResult = JsonConvert.DeserializeObject<PostResponseResult>(response);
                if(postResult.Result == "ERROR")
                {
                    result = postResult.Errors;
                }
            }
            LogOut();
            return result;
        }

        #endregion
    }
}
