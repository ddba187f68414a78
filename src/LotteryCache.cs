/*
 * Keeps two file-backed lottery caches: one maps an order id to the lottery data of that order's
 * items, the other maps an instant ticket number to its info. The order cache stores each order as
 * a CacheOrderInfo but hands it back as a plain object. Every read therefore serializes that
 * object to JSON, reads it back as a string-keyed dictionary, and rebuilds typed items in
 * GetCacheOrderInfo. Writes load the whole order, change its item list and store the whole order
 * again under the same id. Public AddOrUpdate, DeleteCacheLotteryInfo and TryGetLotteryInfo call
 * Contains first, which keeps the private Add, Update and Delete from reaching orders or items
 * that are not there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Cache;
using Resto.Front.Api;
using LormeDor.Front.VelvoLia.Models.DTOs;
using LormeDor.Front.VelvoLia.Models.DTOs.Bingo;
using LormeDor.Front.VelvoLia.Models.DTOs.Numeric.Requests;
using LormeDor.Front.VelvoLia.Models.DTOs.Other;
using System.IO;
using Newtonsoft.Json;
using LormeDor.Front.VelvoLia.Models.DTOs.Cache;

namespace LormeDor.Front.VelvoLia.Models
{
    /// <summary>
    /// Every member is static, so all callers in the process share the same two caches and their
    /// files.
    /// </summary>
    public class LotteryCache
    {
        #region WET_TICKET

        /// <summary>
        /// Order cache keyed by order id and persisted to lotteryCache.json in the plugin data
        /// storage directory. Its value type is object, so what TryGetById or GetById return is not
        /// typed as CacheOrderInfo and has to pass through GetCacheOrderInfo. The path is computed
        /// in a static initializer when the class is first used, so PluginContext.Integration must
        /// already be available at that moment.
        /// </summary>
        private static readonly SerializableCache<Guid, object> _lotteryCache =
            new SerializableCache<Guid, object>(
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "lotteryCache.json"));

        /// <summary>
        /// Upsert for one item of one order. Contains picks the branch: if the order already holds
        /// the item, Update replaces its entry. Otherwise Add appends the item, creating the order
        /// when it is not cached yet. Calling Add directly for an item that is already there would
        /// leave two entries with the same item id.
        /// </summary>
        public static void AddOrUpdate(Guid orderId, Guid itemId, CacheLotteryInfo lotteryInfo)
        {
            if (Contains(orderId, itemId))
                Update(orderId, itemId, lotteryInfo);
            else
                Add(orderId, itemId, lotteryInfo);
        }
        /// <summary>
        /// Rebuilds a typed order from the dictionary form of the stored JSON. Each top-level value
        /// is read as a JSON array of item objects, and the items from every such value are merged
        /// into one list. A top-level value that is not such an array makes deserialization throw.
        /// The returned order always has a non-null ItemsInfoList, which is empty when no items
        /// were read.
        /// </summary>
        private static CacheOrderInfo GetCacheOrderInfo(Dictionary<string, object> keyValuePairs)
        {
            // A fresh object is built on every call, so the result never shares instances with
            // what the cache holds.
            CacheOrderInfo cacheOrderInfo = new CacheOrderInfo();
            cacheOrderInfo.ItemsInfoList = new List<CacheItemInfo>();
            foreach (var keyValueItemsList in keyValuePairs)
            {
                // For a nested JSON value, ToString yields its JSON text, which is parsed again
                // here. Each array element becomes a dictionary of that item's raw fields.
                foreach (var itemsInfo in JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(keyValueItemsList.Value.ToString()))
                {
                    CacheItemInfo cacheItemInfo = new CacheItemInfo();
                    object value;
                    // Dictionary lookups here are case-sensitive, so the stored JSON must use
                    // exactly "itemId", "lotteryInfo" and "type". When a key is missing,
                    // TryGetValue leaves value null and the ToString call that follows throws.
                    itemsInfo.TryGetValue("itemId", out value);
                    cacheItemInfo.ItemId = Guid.Parse(value.ToString());
                    itemsInfo.TryGetValue("lotteryInfo", out value);
                    // The lotteryInfo object is parsed into a flat map from field names to raw
                    // values. Nested request and response objects stay as JSON tokens until the
                    // switch below deserializes them into the DTO class that matches the lottery
                    // type.
                    var lotteryInfoValues = JsonConvert.DeserializeObject<Dictionary<string, object>>(value.ToString());
                    // LotteryInfo is set before any field is read, so every rebuilt item has a
                    // non-null LotteryInfo, even one with no recognised fields.
                    cacheItemInfo.LotteryInfo = new CacheLotteryInfo();
                    object lotteryType;
                    lotteryInfoValues.TryGetValue("type", out lotteryType);
                    // The stored number is used as an index into Enum.GetValues, not cast to the
                    // enum. GetValues lists the members in ascending order of their values, so
                    // "type": 2 picks the third member in that order. A number at or beyond the
                    // member count throws, and a missing "type" throws on ToString.
                    cacheItemInfo.LotteryInfo.Type = (CacheLotteryType)Enum.GetValues(typeof(CacheLotteryType)).GetValue(int.Parse(lotteryType.ToString()));
                    // Every field of the lottery info is visited. The lottery type decides which
                    // DTO classes the four request and response keys are deserialized into. Fields
                    // not listed for that type, including "type" itself, fall to default and are
                    // ignored.
                    foreach (var lotteryInfoField in lotteryInfoValues)
                    {
                        // Type is the same for every field of one item, so this switch takes the
                        // same branch on each pass; only the inner switch on the field name
                        // varies.
                        switch (cacheItemInfo.LotteryInfo.Type)
                        {
                            // Bingo coupon: uses the coupon validate and register classes and also
                            // restores the list of chosen numbers.
                            case CacheLotteryType.Bingo_Coupon:
                                {
                                    switch (lotteryInfoField.Key)
                                    {
                                        case "validateRequest":
                                            // ValidateRequest and the other request and response
                                            // properties receive objects of different classes
                                            // depending on the lottery type, so code reading them
                                            // needs Type to know what class it holds.
                                            cacheItemInfo.LotteryInfo.ValidateRequest = JsonConvert.DeserializeObject<BingoValidateCouponRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "validateResponse":
                                            cacheItemInfo.LotteryInfo.ValidateResponse = JsonConvert.DeserializeObject<DTOs.Bingo.BingoValidateResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerRequest":
                                            cacheItemInfo.LotteryInfo.RegisterRequest = JsonConvert.DeserializeObject<BingoRegisterCouponRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerResponse":
                                            cacheItemInfo.LotteryInfo.RegisterResponse = JsonConvert.DeserializeObject<BingoRegisterCouponResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "phone":
                                            cacheItemInfo.LotteryInfo.Phone = lotteryInfoField.Value.ToString();
                                            break;
                                        // The key is spelled "tiketPrice" and must match the
                                        // stored name exactly. Decimal.Parse reads the ToString
                                        // text of the parsed JSON number using the current
                                        // culture.
                                        case "tiketPrice":
                                            cacheItemInfo.LotteryInfo.TiketPrice = Decimal.Parse(lotteryInfoField.Value.ToString());
                                            break;
                                        case "selectedProduct":
                                            cacheItemInfo.LotteryInfo.SelectedProduct = JsonConvert.DeserializeObject<ProductInfoBase>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "numbers":
                                            cacheItemInfo.LotteryInfo.Numbers = JsonConvert.DeserializeObject<List<int>>(lotteryInfoField.Value.ToString());
                                            break;
                                        // bool.TryParse accepts the "True" or "False" text of a
                                        // parsed JSON boolean. Any other value leaves
                                        // IsRegisterResponseError unchanged instead of throwing.
                                        case "isRegisterResponseError":
                                            {
                                                bool isRegisterResponse;
                                                if (bool.TryParse(lotteryInfoField.Value.ToString(), out isRegisterResponse))
                                                    cacheItemInfo.LotteryInfo.IsRegisterResponseError = isRegisterResponse;
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            // Bingo ticket: same keys as the coupon branch but with the ticket
                            // classes. It is the only type that also restores
                            // "reserveTicketResponse".
                            case CacheLotteryType.Bingo_Tiket:
                                {
                                    switch (lotteryInfoField.Key)
                                    {
                                        case "validateRequest":
                                            cacheItemInfo.LotteryInfo.ValidateRequest = JsonConvert.DeserializeObject<BingoValidateTicketRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "validateResponse":
                                            cacheItemInfo.LotteryInfo.ValidateResponse = JsonConvert.DeserializeObject<BingoValidateTiketResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerRequest":
                                            cacheItemInfo.LotteryInfo.RegisterRequest = JsonConvert.DeserializeObject<BingoRegisterTicketRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerResponse":
                                            cacheItemInfo.LotteryInfo.RegisterResponse = JsonConvert.DeserializeObject<BingoRegisterTicketResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "phone":
                                            cacheItemInfo.LotteryInfo.Phone = lotteryInfoField.Value.ToString();
                                            break;
                                        case "tiketPrice":
                                            cacheItemInfo.LotteryInfo.TiketPrice = Decimal.Parse(lotteryInfoField.Value.ToString());
                                            break;
                                        case "selectedProduct":
                                            cacheItemInfo.LotteryInfo.SelectedProduct = JsonConvert.DeserializeObject<ProductInfoBase>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "reserveTicketResponse":
                                            cacheItemInfo.LotteryInfo.ReserveTicketResponse = JsonConvert.DeserializeObject<BingoReserveTicketResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "numbers":
                                            cacheItemInfo.LotteryInfo.Numbers = JsonConvert.DeserializeObject<List<int>>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "isRegisterResponseError":
                                            {
                                                bool isRegisterResponse;
                                                if (bool.TryParse(lotteryInfoField.Value.ToString(), out isRegisterResponse))
                                                    cacheItemInfo.LotteryInfo.IsRegisterResponseError = isRegisterResponse;
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            // Numeric combination: there is no "numbers" case, so a stored numbers
                            // list is ignored on read for this type. The register classes are
                            // shared with the numeric coupon branch.
                            case CacheLotteryType.Numeric_Combination:
                                {
                                    switch (lotteryInfoField.Key)
                                    {
                                        case "validateRequest":
                                            cacheItemInfo.LotteryInfo.ValidateRequest = JsonConvert.DeserializeObject<NumericValidateCombinationRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "validateResponse":
                                            cacheItemInfo.LotteryInfo.ValidateResponse = JsonConvert.DeserializeObject<NumericValidateCombinationResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerRequest":
                                            cacheItemInfo.LotteryInfo.RegisterRequest = JsonConvert.DeserializeObject<NumericRegisterRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerResponse":
                                            cacheItemInfo.LotteryInfo.RegisterResponse = JsonConvert.DeserializeObject<NumericRegisterResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "phone":
                                            cacheItemInfo.LotteryInfo.Phone = lotteryInfoField.Value.ToString();
                                            break;
                                        case "tiketPrice":
                                            cacheItemInfo.LotteryInfo.TiketPrice = Decimal.Parse(lotteryInfoField.Value.ToString());
                                            break;
                                        case "selectedProduct":
                                            cacheItemInfo.LotteryInfo.SelectedProduct = JsonConvert.DeserializeObject<ProductInfoBase>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "isRegisterResponseError":
                                            {
                                                bool isRegisterResponse;
                                                if (bool.TryParse(lotteryInfoField.Value.ToString(), out isRegisterResponse))
                                                    cacheItemInfo.LotteryInfo.IsRegisterResponseError = isRegisterResponse;
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            // Numeric coupon: differs from the combination branch only in the
                            // validate request and response classes.
                            case CacheLotteryType.Numeric_Coupon:
                                {
                                    switch (lotteryInfoField.Key)
                                    {
                                        case "validateRequest":
                                            cacheItemInfo.LotteryInfo.ValidateRequest = JsonConvert.DeserializeObject<NumericValidateCouponRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "validateResponse":
                                            cacheItemInfo.LotteryInfo.ValidateResponse = JsonConvert.DeserializeObject<NumericValidateCouponResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerRequest":
                                            cacheItemInfo.LotteryInfo.RegisterRequest = JsonConvert.DeserializeObject<NumericRegisterRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerResponse":
                                            cacheItemInfo.LotteryInfo.RegisterResponse = JsonConvert.DeserializeObject<NumericRegisterResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "phone":
                                            cacheItemInfo.LotteryInfo.Phone = lotteryInfoField.Value.ToString();
                                            break;
                                        case "tiketPrice":
                                            cacheItemInfo.LotteryInfo.TiketPrice = Decimal.Parse(lotteryInfoField.Value.ToString());
                                            break;
                                        case "selectedProduct":
                                            cacheItemInfo.LotteryInfo.SelectedProduct = JsonConvert.DeserializeObject<ProductInfoBase>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "isRegisterResponseError":
                                            {
                                                bool isRegisterResponse;
                                                if (bool.TryParse(lotteryInfoField.Value.ToString(), out isRegisterResponse))
                                                    cacheItemInfo.LotteryInfo.IsRegisterResponseError = isRegisterResponse;
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            // Instant ticket: uses the instant validate and register classes. Like
                            // the numeric types, it restores neither "numbers" nor
                            // "reserveTicketResponse".
                            case CacheLotteryType.Instant_Ticket:
                                {
                                    switch (lotteryInfoField.Key)
                                    {
                                        case "validateRequest":
                                            cacheItemInfo.LotteryInfo.ValidateRequest = JsonConvert.DeserializeObject<InstantValidateTicketRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "validateResponse":
                                            cacheItemInfo.LotteryInfo.ValidateResponse = JsonConvert.DeserializeObject<InstantValidateTiketResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerRequest":
                                            cacheItemInfo.LotteryInfo.RegisterRequest = JsonConvert.DeserializeObject<InstantRegisterTicketRequest>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "registerResponse":
                                            cacheItemInfo.LotteryInfo.RegisterResponse = JsonConvert.DeserializeObject<InstantRegisterTicketResponse>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "phone":
                                            cacheItemInfo.LotteryInfo.Phone = lotteryInfoField.Value.ToString();
                                            break;
                                        case "tiketPrice":
                                            cacheItemInfo.LotteryInfo.TiketPrice = Decimal.Parse(lotteryInfoField.Value.ToString());
                                            break;
                                        case "selectedProduct":
                                            cacheItemInfo.LotteryInfo.SelectedProduct = JsonConvert.DeserializeObject<ProductInfoBase>(lotteryInfoField.Value.ToString());
                                            break;
                                        case "isRegisterResponseError":
                                            {
                                                bool isRegisterResponse;
                                                if (bool.TryParse(lotteryInfoField.Value.ToString(), out isRegisterResponse))
                                                    cacheItemInfo.LotteryInfo.IsRegisterResponseError = isRegisterResponse;
                                                break;
                                            }
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            // For an index that maps to any other enum member, the item keeps only
                            // Type and none of its fields are restored.
                            default:
                                break;
                        }
                    }
                    // The item is appended even when none of its fields matched, so each element
                    // of the stored arrays yields exactly one CacheItemInfo.
                    cacheOrderInfo.ItemsInfoList.Add(cacheItemInfo);
                }
            }
            return cacheOrderInfo;
        }

        /// <summary>
        /// Удаляет информацию о проверки талона и регистрации талова в системе национальной лоторее из кэша, если такой ордер был найден
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="itemId">Идентификатор блюда</param>
        public static void DeleteCacheLotteryInfo(Guid orderId, Guid itemId)
        {
            //Если в кеше присутствует ордер и есть в ордере блюдо
            if (Contains(orderId, itemId))
            {
                // Delete uses First with no fallback, so this Contains check keeps it from
                // throwing when the order or item is absent. In that case the call does nothing.
                Delete(orderId, itemId);
            }
        }

        /// <summary>
        /// Provides a mechanism to determine whether the <see cref="LotteryCache"/> contains the specified orderId and itemId
        /// </summary>
        private static bool Contains(Guid orderId, Guid itemId)
        {
            object lotteryInfoObj;
            //Searches for the specified key and returns its value
            if (_lotteryCache.TryGetById(orderId, out lotteryInfoObj))
            {
                // The whole order is parsed on every call, so the cost grows with the number of
                // items in the order. Parse errors from GetCacheOrderInfo propagate out of this
                // method and out of every public method that calls it.
                var cacheOrderInfo = GetCacheOrderInfo(
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(
                            JsonConvert.SerializeObject(lotteryInfoObj))
                );
                //Если ордер не пустой и что в ордере есть позиция
                if (cacheOrderInfo != null && cacheOrderInfo.ItemsInfoList != null && cacheOrderInfo.ItemsInfoList.FirstOrDefault(x => x.ItemId == itemId) != null
                    && cacheOrderInfo.ItemsInfoList.FirstOrDefault(x => x.ItemId == itemId).LotteryInfo != null)
                {
                    // A true result needs a matching item id and a non-null LotteryInfo.
                    // GetCacheOrderInfo always sets LotteryInfo, so in practice a matching item id
                    // is enough.
                    return true;
                }
            }
            //Еслли не нашли ордер и позицию то возвращаем false
            return false;
        }

        /// <summary>
        /// Deletes the value for a key from the <see cref="LotteryCache"/>
        /// </summary>
        private static void Delete(Guid orderId, Guid itemId)
        {
            object lotteryInfoObj;
            // The return value is ignored, so the caller must have checked Contains. For an absent
            // order, lotteryInfoObj stays null, serializes to the JSON literal null, and
            // GetCacheOrderInfo then fails on the null dictionary.
            _lotteryCache.TryGetById(orderId, out lotteryInfoObj);
            var cacheOrderInfo = GetCacheOrderInfo(
                JsonConvert.DeserializeObject<Dictionary<string, object>>(
                        JsonConvert.SerializeObject(lotteryInfoObj))
            );
            // First removes only one entry, so with duplicate item ids the later ones stay. First
            // throws if no item matches.
            cacheOrderInfo.ItemsInfoList.Remove(cacheOrderInfo.ItemsInfoList.First(x => x.ItemId == itemId));
            // The whole order is written back even when its list is now empty. The order id
            // therefore stays in the cache with no items, and TryGetItemsInfos still returns true
            // for it with an empty list.
            _lotteryCache.AddOrUpdate(orderId, cacheOrderInfo);
        }

        /// <summary>
        /// Replaces value in the <see cref="LotteryCache"/>
        /// </summary>
        private static void Update(Guid orderId, Guid itemId, CacheLotteryInfo lotteryInfo)
        {
            object lotteryInfoObj;
            _lotteryCache.TryGetById(orderId, out lotteryInfoObj);
            var cacheOrderInfo = GetCacheOrderInfo(
                JsonConvert.DeserializeObject<Dictionary<string, object>>(
                        JsonConvert.SerializeObject(lotteryInfoObj))
            );
            cacheOrderInfo.ItemsInfoList.Remove(cacheOrderInfo.ItemsInfoList.First(x => x.ItemId == itemId));
            // Removing and then appending moves the updated item to the end of the list. Item
            // order within a cached order therefore follows the order of the last writes, not
            // first insertion.
            cacheOrderInfo.ItemsInfoList.Add(new CacheItemInfo(itemId, lotteryInfo));
            // The rebuilt order replaces the stored one for this id. Other items come from the
            // parsed copy, so they are stored again with only the fields GetCacheOrderInfo
            // restores for their type.
            _lotteryCache.AddOrUpdate(orderId, cacheOrderInfo);
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="LotteryCache"/> if the key does not already exist
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="itemId">Идентификатор блюда</param>
        /// <param name="lotteryInfo">Информация о проверке талона в системе национальной лоторее</param>
        private static void Add(Guid orderId, Guid itemId, CacheLotteryInfo lotteryInfo)
        {
            CacheOrderInfo cacheOrderInfo = null;
            //если найдена информция об ордера в кеше
            if (_lotteryCache.TryGetById(orderId, out Object cacheInfoObj))
            {
                // An existing order is rebuilt and extended, so its other items are kept.
                cacheOrderInfo = GetCacheOrderInfo(
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(
                            JsonConvert.SerializeObject(cacheInfoObj))
                );
            }
            else
            {
                // A new order starts with an empty list so that the append below has a list to add
                // to.
                cacheOrderInfo = new CacheOrderInfo();
                cacheOrderInfo.ItemsInfoList = new List<CacheItemInfo>();
            }

            // There is no duplicate check here. The public AddOrUpdate reaches this only when
            // Contains found no item with this id.
            cacheOrderInfo.ItemsInfoList.Add(new CacheItemInfo(itemId, lotteryInfo));
            _lotteryCache.AddOrUpdate(orderId, cacheOrderInfo);
        }

        /// <summary>
        /// Gets the value associated with the specified orderId and itemId
        /// </summary>
        public static bool TryGetLotteryInfo(Guid orderId, Guid itemId, out CacheLotteryInfo lotteryInfo)
        {
            lotteryInfo = null;
            // Contains and GetLotteryInfo each read and parse the order, so a successful lookup
            // parses it twice. lotteryInfo stays null whenever false is returned.
            if (Contains(orderId, itemId))
            {
                lotteryInfo = GetLotteryInfo(orderId, itemId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the list of CacheItemInfo by orderId
        /// </summary>
        public static bool TryGetItemsInfos(Guid orderId, out List<CacheItemInfo> lotteryInfo)
        {
            lotteryInfo = null;
            if (_lotteryCache.TryGetById(orderId, out Object cacheInfoObj))
            {
                var cacheOrderInfo = GetCacheOrderInfo(
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(
                            JsonConvert.SerializeObject(cacheInfoObj))
                );

                //Если найдено хотябы одно блюдо со значением LotteryInfo то возвращаем его
                if (cacheOrderInfo?.ItemsInfoList != null)
                {
                    // GetCacheOrderInfo always returns a non-null list, so once the order is found
                    // and parses, this returns true even when the list is empty. The list is a
                    // freshly built copy, so changing it does not alter the cache unless the items
                    // are written back through AddOrUpdate.
                    lotteryInfo = cacheOrderInfo.ItemsInfoList;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Get CacheItemInfo.LotteryInfo by orderId and itemId 
        /// </summary>
        public static CacheLotteryInfo GetLotteryInfo(Guid orderId, Guid itemId)
        {
            // Nothing here checks that the order exists. TryGetLotteryInfo calls Contains before
            // reaching this method.
            var cacheInfoObj = _lotteryCache.GetById(orderId);
            var cacheOrderInfo = GetCacheOrderInfo(
                JsonConvert.DeserializeObject<Dictionary<string, object>>(
                        JsonConvert.SerializeObject(cacheInfoObj))
            );

            //Если найдено хотябы одно блюдо со значением LotteryInfo то возвращаем его
            var itmInfo = cacheOrderInfo.ItemsInfoList.FirstOrDefault(x => x.ItemId == itemId);
            // When several entries share the item id, the first one in list order is returned. A
            // missing item ends in a plain Exception naming both ids rather than a null return.
            if (itmInfo != null)
            {
                return itmInfo.LotteryInfo;
            }
            throw new Exception($"Cannot get value by orderId \"{orderId}\" an itemId \"{itemId}\"");
        }

        /// <summary>
        /// Очистка кеша
        /// </summary>
        public static void Clear()
        {
            // The order cache and the instant-ticket cache are cleared together. No separate way
            // to clear just one of them is exposed.
            _lotteryCache.Clear();
            _instantlyLotteryCache.Clear();
        }
        #endregion

        #region INSTANTLY_TICKET
        /// <summary>
        /// Instant-ticket cache keyed by ticket number and persisted to instantlyLotteryCache.json.
        /// Its value type is InstantlyLottarryInfo, so entries come back typed and need no JSON
        /// round trip. Static initializers run in textual order, so this one runs after the order
        /// cache's, when the class is first used.
        /// </summary>
        private static readonly SerializableCache<string, InstantlyLottarryInfo> _instantlyLotteryCache =
                    new SerializableCache<string, InstantlyLottarryInfo>(
                    Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "instantlyLotteryCache.json"));

        /// <summary>
        /// Both branches end in the same AddOrUpdate call on the underlying cache. The result is
        /// therefore the new value stored under the ticket number, whether or not an entry existed
        /// before.
        /// </summary>
        public static void AddOrUpdate(string ticketNumber, InstantlyLottarryInfo lotteryInfo)
        {
            if (Contains(ticketNumber))
                Update(ticketNumber, lotteryInfo);
            else
                Add(ticketNumber, lotteryInfo);
        }

        /// <summary>
        /// Unlike the order overload, this checks only that the key exists; the value found is not
        /// inspected or parsed.
        /// </summary>
        private static bool Contains(string ticketNumber)
        {
            InstantlyLottarryInfo lotteryInfoObj;
            //Searches for the specified key and returns its value
            return _instantlyLotteryCache.TryGetById(ticketNumber, out lotteryInfoObj);
        }

        /// <summary>
        /// Replaces value in the <see cref="LotteryCache"/>
        /// </summary>
        private static void Update(string ticketNumber, InstantlyLottarryInfo lotteryInfo)
        {
            InstantlyLottarryInfo oldlotteryInfo;
            _instantlyLotteryCache.TryGetById(ticketNumber, out oldlotteryInfo);
            oldlotteryInfo = lotteryInfo;
            // The stored value is replaced wholesale by lotteryInfo; no fields of the previous
            // entry are merged in.
            _instantlyLotteryCache.AddOrUpdate(ticketNumber, oldlotteryInfo);
        }

        /// <summary>
        /// Adds a key/value pair to the <see cref="LotteryCache"/> if the key does not already exist
        /// </summary>
        /// <param name="ticketNumber">Номер билета</param>
        /// <param name="lotteryInfo">Информация о билете моментальной лотереи</param>
        private static void Add(string ticketNumber, InstantlyLottarryInfo lotteryInfo)
        {
            // This writes through AddOrUpdate, so an entry that already exists for the ticket
            // number is overwritten rather than rejected.
            _instantlyLotteryCache.AddOrUpdate(ticketNumber, lotteryInfo);
        }

        /// <summary>
        /// Gets the value associated with the specified ticketNumber
        /// </summary>
        public static bool TryGetLotteryInfo(string ticketNumber, out InstantlyLottarryInfo lotteryInfo)
        {
            // The lookup goes straight to the typed cache, with none of the JSON parsing the order
            // overload needs.
            return _instantlyLotteryCache.TryGetById(ticketNumber, out lotteryInfo);
        }
        #endregion
    }
}
