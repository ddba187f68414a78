// Stand-in for the lottery operator's partner API: serves every path VelvoLiaApiClient calls,
// from its own seed file (lottery-seed.json), keeping sold, reserved, registered and paid state
// while it runs. Plain HTTP on 127.0.0.1; errors are non-2xx with {timestamp, code, status, message}.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs.LotteryApi
{
    public class Draw
    {
        public string DrawNumber { get; set; }
        public long DrawDate { get; set; }
        public long SalesDeadline { get; set; }
        public bool Open { get; set; }
        public List<int> Main { get; set; } = new List<int>();
        public List<int> Sub { get; set; } = new List<int>();
        public int WinAmount { get; set; }
        public int JackpotFinal { get; set; }
    }

    public class Product
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductType { get; set; }
        public string ProductStatus { get; set; }
        public decimal MinPrice { get; set; }
        public int MainNumbersMin { get; set; }
        public int MainNumbersMax { get; set; }
        public int AddNumbersMin { get; set; }
        public int AddNumbersMax { get; set; }
        public int MainNumbersMaxValue { get; set; }
        public int AddNumbersMaxValue { get; set; }
        public List<Draw> Draws { get; set; } = new List<Draw>();
    }

    /// <summary>Any numbered paper: bingo coupon, bingo paper ticket, bingo e-ticket, numeric coupon or instant ticket.</summary>
    public class Ticket
    {
        public string Kind { get; set; }
        public string Number { get; set; }
        public string ProductCode { get; set; }
        public string DrawNumber { get; set; }
        public List<int> Numbers { get; set; } = new List<int>();
        public List<int> AddNumbers { get; set; } = new List<int>();
        public string VerificationCode { get; set; }
        public decimal Prize { get; set; }
        /// <summary>free, reserved or sold.</summary>
        public string State { get; set; } = "free";
        public string Phone { get; set; }
        public bool Paid { get; set; }
    }

    public class Registration
    {
        public string OperationId { get; set; }
        public string TicketNumber { get; set; }
        public string ProductCode { get; set; }
        public string DrawNumber { get; set; }
        public string Phone { get; set; }
        public decimal TicketPrice { get; set; }
        public List<int> Numbers { get; set; }
        public List<int> AddNumbers { get; set; }
        /// <summary>The seeded ticket or coupon it sold, when there is one.</summary>
        public string SourceNumber { get; set; }
        public bool Cancelled { get; set; }
    }

    public class LotterySeed
    {
        public Dictionary<string, bool> SalePlaces { get; set; } = new Dictionary<string, bool>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Ticket> Tickets { get; set; } = new List<Ticket>();
    }

    public class LotteryApiServer : JsonHttpServer
    {
        private const string Api = "/partner-api/api/v1/";
        private readonly LotterySeed _data;
        private readonly Dictionary<string, int> _eTicketOffsets = new Dictionary<string, int>();
        private long _nextTicket = 1;

        public LotteryApiServer(string seedPath)
        {
            _data = JsonConvert.DeserializeObject<LotterySeed>(File.ReadAllText(seedPath));
        }

        public List<Registration> Registrations { get; } = new List<Registration>();

        public IReadOnlyList<Ticket> Tickets => _data.Tickets;

        public static void Main(string[] args)
        {
            RunMain(args, seed => new LotteryApiServer(seed), "lottery-seed.json");
        }

        protected override object Handle(StubRequest request, JToken body)
        {
            var path = request.Path;
            if (!path.StartsWith(Api))
                throw new HttpError(404, "NOT_FOUND", $"Unknown path {path}");
            var q = request.Query;
            switch (path.Substring(Api.Length))
            {
                case "salesPoints":
                    CheckSalePlace(q["salePlaceInfo"]);
                    return new { salePlaceInfo = q["salePlaceInfo"], active = true };
                case "partners/getProductList":
                    return _data.Products.Where(x => x.ProductType == (string)body["productType"] && x.ProductStatus == (string)body["productStatus"]).Select(ProductInfo).ToList();
                case "partners/getProduct":
                    return ProductInfo(FindProduct(q["productCode"]));
                case "partners/getDrawDetails":
                    return DrawDetails(FindProduct(q["productCode"]), q["drawNumber"]);
                case "lottery/bingoGetTicket":
                    return BingoETickets(FindProduct((string)body["productCode"]), (int)body["combinationCount"], body["favoriteNumbers"]?.ToObject<List<int>>());
                case "lottery/validateTicket":
                    return ValidateTicket(body);
                case "lottery/reserveTicket":
                    return ReserveTicket(body);
                case "lottery/reserveTicketCancel":
                    return CancelReservation(body);
                case "lottery/bingoValidateCoupon":
                    return ValidateCoupon(body, "bingoCoupon");
                case "lottery/numericValidateCoupon":
                    return ValidateCoupon(body, "numericCoupon");
                case "lottery/numericValidateCombination":
                    return new { ticketPrice = CombinationPrice(body) };
                case "user/registerBingoTicket/receiptMessage":
                    return RegisterBingoTicket(body);
                case "user/registerBingoCoupon":
                    return RegisterCoupon(body);
                case "user/registerNumericTicket/receiptMessage":
                    return RegisterNumeric(body);
                case "user/registerInstantTicket":
                    return RegisterInstant(body);
                case "user/registerTicketCancel":
                    return CancelRegistration(body);
                case "lottery/verifyInstantTicketWin":
                    return VerifyWin(body);
                case "lottery/registerWin":
                    return RegisterWin(body);
                default:
                    throw new HttpError(404, "NOT_FOUND", $"Unknown path {path}");
            }
        }

        private void CheckSalePlace(string salePlace)
        {
            if (salePlace == null || !_data.SalePlaces.TryGetValue(salePlace, out bool active))
                throw new HttpError(404, "SALE_PLACE_NOT_FOUND", $"Sale place {salePlace} not found");
            if (!active)
                throw new HttpError(403, "SALE_PLACE_INACTIVE", $"Sale place {salePlace} is not active");
        }

        private Product FindProduct(string productCode)
        {
            return _data.Products.FirstOrDefault(x => x.ProductCode == productCode)
                ?? throw new HttpError(404, "PRODUCT_NOT_FOUND", $"Product {productCode} not found");
        }

        private static Draw OpenDraw(Product product, string drawNumber = null)
        {
            var draw = product.Draws.FirstOrDefault(x => x.Open && (drawNumber == null || x.DrawNumber == drawNumber));
            return draw ?? throw new HttpError(409, "DRAW_CLOSED", $"Draw {drawNumber} of product {product.ProductCode} is not open for sale");
        }

        private static object ProductInfo(Product product)
        {
            var draw = product.Draws.FirstOrDefault(x => x.Open);
            return new
            {
                productCode = product.ProductCode,
                productName = product.ProductName,
                productType = product.ProductType,
                productStatus = product.ProductStatus,
                minPrice = product.MinPrice,
                maxPrice = product.MinPrice,
                mainNumbersMin = product.MainNumbersMin,
                mainNumbersMax = product.MainNumbersMax,
                addNumbersMin = product.AddNumbersMin,
                addNumbersMax = product.AddNumbersMax,
                drawNumber = draw?.DrawNumber,
                drawDate = draw?.DrawDate ?? 0,
                sellUntilDate = draw?.SalesDeadline ?? 0,
                draws = product.Draws.Where(x => x.Open).Select(x => new { drawNumber = x.DrawNumber, drawDate = x.DrawDate, jackpotFinal = x.JackpotFinal, salesDeadline = x.SalesDeadline })
            };
        }

        private object DrawDetails(Product product, string drawNumber)
        {
            var draw = product.Draws.FirstOrDefault(x => x.DrawNumber == drawNumber)
                ?? throw new HttpError(404, "DRAW_NOT_FOUND", $"Draw {drawNumber} of product {product.ProductCode} not found");
            return new
            {
                productType = product.ProductType,
                productCode = product.ProductCode,
                drawNumber = draw.DrawNumber,
                drawDate = DateTimeOffset.FromUnixTimeMilliseconds(draw.DrawDate).UtcDateTime,
                main = draw.Main,
                sub = draw.Sub,
                ticketCount = Registrations.Count(x => !x.Cancelled && x.ProductCode == product.ProductCode && x.DrawNumber == draw.DrawNumber),
                winAmount = draw.WinAmount,
                jackpotFinal = draw.JackpotFinal
            };
        }

        /// <summary>Free e-tickets holding every favourite number; each call moves on to the next ones.</summary>
        private object BingoETickets(Product product, int count, List<int> favoriteNumbers)
        {
            var free = _data.Tickets.Where(x => x.Kind == "bingoETicket" && x.ProductCode == product.ProductCode && x.State == "free"
                && (favoriteNumbers == null || favoriteNumbers.All(x.Numbers.Contains))).ToList();
            _eTicketOffsets.TryGetValue(product.ProductCode, out int offset);
            var page = free.Skip(offset % Math.Max(free.Count, 1)).Concat(free).Take(Math.Min(count, free.Count)).ToList();
            _eTicketOffsets[product.ProductCode] = offset + page.Count;
            return new { productCode = product.ProductCode, tickets = page.Select(x => new { combinationNumber = x.Number, numbers = x.Numbers }) };
        }

        private Ticket FindTicket(string number, params string[] kinds)
        {
            return _data.Tickets.FirstOrDefault(x => x.Number == number && kinds.Contains(x.Kind))
                ?? throw new HttpError(404, "TICKET_NOT_FOUND", $"Ticket {number} not found");
        }

        private static Ticket Free(Ticket ticket)
        {
            if (ticket.State != "free")
                throw new HttpError(409, "TICKET_NOT_AVAILABLE", $"Ticket {ticket.Number} is {ticket.State}");
            return ticket;
        }

        private object ValidateTicket(JToken body)
        {
            var product = FindProduct((string)body["productCode"]);
            var ticket = Free(FindTicket((string)body["ticketNumber"], product.ProductType == "INSTANTLY_LOTTERY" ? "instantTicket" : "bingoTicket"));
            if (ticket.ProductCode != product.ProductCode)
                throw new HttpError(409, "PRODUCT_MISMATCH", $"Ticket {ticket.Number} is not of product {product.ProductCode}");
            return new { productCode = product.ProductCode, ticketPrice = product.MinPrice, drawNumber = ticket.DrawNumber, ticketNumber = ticket.Number };
        }

        private object ReserveTicket(JToken body)
        {
            CheckSalePlace((string)body["salePlaceInfo"]);
            var product = FindProduct((string)body["productCode"]);
            OpenDraw(product, (string)body["drawNumber"]);
            var ticket = Free(FindTicket((string)body["combinationNumber"], "bingoETicket"));
            ticket.State = "reserved";
            ticket.Phone = (string)body["phoneNumber"];
            return new { reserveUntilTime = DateTimeOffset.UtcNow.AddMinutes(30).ToUnixTimeMilliseconds(), ticketNumber = ticket.Number, ticketPrice = product.MinPrice };
        }

        private object CancelReservation(JToken body)
        {
            var ticket = FindTicket((string)body["ticketNumber"], "bingoETicket");
            if (ticket.State != "reserved")
                throw new HttpError(409, "NOT_RESERVED", $"Ticket {ticket.Number} is {ticket.State}, not reserved");
            if (ticket.Phone != (string)body["phoneNumber"])
                throw new HttpError(403, "PHONE_MISMATCH", $"Ticket {ticket.Number} is reserved under another phone");
            ticket.State = "free";
            ticket.Phone = null;
            return new { productCode = ticket.ProductCode, ticketNumber = ticket.Number, phoneNumber = (string)body["phoneNumber"] };
        }

        private object ValidateCoupon(JToken body, string kind)
        {
            var product = FindProduct((string)body["productCode"]);
            var coupon = Free(FindTicket((string)body["couponNumber"], kind));
            OpenDraw(product, (string)body["drawNumber"]);
            if (coupon.ProductCode != product.ProductCode)
                throw new HttpError(409, "PRODUCT_MISMATCH", $"Coupon {coupon.Number} is not of product {product.ProductCode}");
            var price = kind == "numericCoupon" ? Price(product, coupon.Numbers.Count, coupon.AddNumbers.Count) : product.MinPrice;
            return new { productCode = product.ProductCode, numbers = coupon.Numbers, addNumbers = coupon.AddNumbers, ticketPrice = price, additionalPrice = 0 };
        }

        private static long Combinations(int n, int k)
        {
            long result = 1;
            for (int i = 1; i <= k; i++)
                result = result * (n - k + i) / i;
            return result;
        }

        private static decimal Price(Product product, int mainCount, int addCount)
        {
            return product.MinPrice * Combinations(mainCount, product.MainNumbersMin) * Combinations(addCount, product.AddNumbersMin);
        }

        /// <summary>Checks a numeric combination against the product and prices it.</summary>
        private decimal CombinationPrice(JToken body)
        {
            var product = FindProduct((string)body["productCode"]);
            OpenDraw(product, (string)body["drawNumber"]);
            var numbers = body["numbers"]?.ToObject<List<int>>() ?? new List<int>();
            var addNumbers = body["addNumbers"]?.ToObject<List<int>>() ?? new List<int>();
            CheckNumbers("main", numbers, product.MainNumbersMin, product.MainNumbersMax, product.MainNumbersMaxValue);
            CheckNumbers("additional", addNumbers, product.AddNumbersMin, product.AddNumbersMax, product.AddNumbersMaxValue);
            return Price(product, numbers.Count, addNumbers.Count);
        }

        private static void CheckNumbers(string name, List<int> numbers, int min, int max, int maxValue)
        {
            if (numbers.Count < min || numbers.Count > max)
                throw new HttpError(400, "WRONG_COMBINATION", $"{numbers.Count} {name} numbers given, {min} to {max} allowed");
            if (numbers.Any(x => x < 1 || x > maxValue))
                throw new HttpError(400, "WRONG_COMBINATION", $"The {name} numbers must be from 1 to {maxValue}");
            if (numbers.Distinct().Count() != numbers.Count)
                throw new HttpError(400, "WRONG_COMBINATION", $"The {name} numbers repeat");
        }

        private Registration Register(JToken body, string productCode, string drawNumber, string ticketNumber, Ticket source)
        {
            CheckSalePlace((string)body["salePlaceInfo"]);
            var operationId = (string)body["operationId"];
            if (Registrations.Any(x => x.OperationId == operationId && !x.Cancelled))
                throw new HttpError(409, "DUPLICATE_OPERATION", $"Operation {operationId} is already registered");
            if (source != null)
                source.State = "sold";
            var registration = new Registration
            {
                OperationId = operationId,
                TicketNumber = ticketNumber ?? $"{productCode}9{_nextTicket++:D6}",
                ProductCode = productCode,
                DrawNumber = drawNumber,
                Phone = (string)body["phoneNumber"],
                TicketPrice = (decimal)body["ticketPrice"],
                Numbers = source?.Numbers ?? body["numbers"]?.ToObject<List<int>>(),
                AddNumbers = source?.AddNumbers ?? body["addNumbers"]?.ToObject<List<int>>(),
                SourceNumber = source?.Number
            };
            Registrations.Add(registration);
            return registration;
        }

        private static object Answer(Registration registration)
        {
            return new
            {
                registrationTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                productCode = registration.ProductCode,
                ticketNumber = registration.TicketNumber,
                drawNumber = registration.DrawNumber,
                numbers = registration.Numbers,
                addNumbers = registration.AddNumbers,
                multiplier = 1,
                ticketPrice = registration.TicketPrice,
                receiptMessage = $"Ticket {registration.TicketNumber} registered"
            };
        }

        /// <summary>A bingo e-ticket must be reserved under the buyer's phone; a paper ticket must be free.</summary>
        private object RegisterBingoTicket(JToken body)
        {
            var ticket = FindTicket((string)body["ticketNumber"], "bingoETicket", "bingoTicket");
            if (ticket.Kind == "bingoETicket" && (ticket.State != "reserved" || ticket.Phone != (string)body["phoneNumber"]))
                throw new HttpError(409, "NOT_RESERVED", $"Ticket {ticket.Number} is not reserved under phone {(string)body["phoneNumber"]}");
            if (ticket.Kind == "bingoTicket")
                Free(ticket);
            var product = FindProduct(ticket.ProductCode);
            return Answer(Register(body, product.ProductCode, ticket.DrawNumber ?? OpenDraw(product).DrawNumber, ticket.Number, ticket));
        }

        private object RegisterCoupon(JToken body)
        {
            var coupon = Free(FindTicket((string)body["couponNumber"], "bingoCoupon"));
            var draw = OpenDraw(FindProduct(coupon.ProductCode), (string)body["drawNumber"]);
            return Answer(Register(body, coupon.ProductCode, draw.DrawNumber, null, coupon));
        }

        private object RegisterNumeric(JToken body)
        {
            CombinationPrice(body);
            return Answer(Register(body, (string)body["productCode"], (string)body["drawNumber"], null, null));
        }

        private object RegisterInstant(JToken body)
        {
            var ticket = Free(FindTicket((string)body["ticketNumber"], "instantTicket"));
            var registration = Register(body, ticket.ProductCode, null, ticket.Number, ticket);
            return new { registrationTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ticketNumber = registration.TicketNumber };
        }

        /// <summary>Cancels a registration by its operationId; a reserved e-ticket goes back to its reservation.</summary>
        private object CancelRegistration(JToken body)
        {
            var registration = Registrations.FirstOrDefault(x => x.OperationId == (string)body["operationId"] && x.TicketNumber == (string)body["ticketNumber"] && !x.Cancelled)
                ?? throw new HttpError(404, "REGISTRATION_NOT_FOUND", $"No registration of ticket {(string)body["ticketNumber"]} by operation {(string)body["operationId"]}");
            registration.Cancelled = true;
            var source = _data.Tickets.FirstOrDefault(x => x.Number == registration.SourceNumber);
            if (source != null)
                source.State = source.Kind == "bingoETicket" ? "reserved" : "free";
            return new { ticketNumber = registration.TicketNumber, operationId = registration.OperationId };
        }

        private Ticket CheckedInstant(JToken body)
        {
            var ticket = FindTicket((string)body["ticketNumber"], "instantTicket");
            if (ticket.VerificationCode != (string)body["verificationCode"])
                throw new HttpError(403, "WRONG_VERIFICATION_CODE", $"Wrong verification code for ticket {ticket.Number}");
            return ticket;
        }

        private object VerifyWin(JToken body)
        {
            var ticket = CheckedInstant(body);
            return new
            {
                productCode = ticket.ProductCode,
                ticketNumber = ticket.Number,
                ticketStatus = ticket.Prize > 0 ? "WIN" : "NO_WIN",
                payStatus = ticket.Paid ? "PAYED" : "NOT_PAYED",
                ticketPrize = ticket.Prize
            };
        }

        private object RegisterWin(JToken body)
        {
            CheckSalePlace((string)body["payPlaceInfo"]);
            var ticket = CheckedInstant(body);
            if (ticket.Prize <= 0)
                throw new HttpError(409, "NOT_A_WIN", $"Ticket {ticket.Number} is not a winning ticket");
            if (ticket.Paid)
                throw new HttpError(409, "ALREADY_PAID", $"The prize of ticket {ticket.Number} is already paid");
            ticket.Paid = true;
            return new { registrationTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }
    }
}
