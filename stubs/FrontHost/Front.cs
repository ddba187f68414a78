// Stand-in for the POS front program: implements the SDK's services for the plug-in (operations,
// notifications, log, integration, dialogs) over a text console, with orders kept in memory, the
// menu read from the back-office stand-in, and a receipt printer that writes each document's text.
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Text;
using System.Xml.Linq;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace FrontHost
{
    public class Front : IOperationService, INotificationService, ILog, IIntegrationService, IViewManager
    {
        private readonly string _dataDirectory;
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> _menuButtons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        private readonly Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>> _orderButtons = new Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly HostObject _host = new HostObject();
        private readonly User _cashier = new User("Кассир Иванова");
        private readonly Notification<(CardInputDialogResult, IOrder, IOperationService, IViewManager)> _cardSlided = new Notification<(CardInputDialogResult, IOrder, IOperationService, IViewManager)>();
        private readonly Notification<EntityChangedEventArgs<IOrder>> _orderChanged = new Notification<EntityChangedEventArgs<IOrder>>();
        private readonly Notification<(IOrder, IUser, IViewManager)> _beforeDeleteOrder = new Notification<(IOrder, IUser, IViewManager)>();
        private readonly Notification<(IReceiptPrinter, IViewManager)> _sessionClosing = new Notification<(IReceiptPrinter, IViewManager)>();
        private readonly Notification<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager)> _deleteNonPrinted = new Notification<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IUser, IViewManager)>();
        private readonly Notification<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager)> _deletePrinted = new Notification<(IOrder, IReadOnlyCollection<IOrderRootItem>, IReadOnlyCollection<IOrderModifierItem>, IDeletionMethod, IUser, IViewManager)>();
        private Order _current;

        public Front(string dataDirectory, TextReader input, TextWriter output)
        {
            _dataDirectory = dataDirectory;
            _input = input;
            _output = output;
        }

        #region Cashier commands

        /// <summary>Reads commands until "quit" or the end of input, then disposes the plug-in.</summary>
        public void Serve(IFrontPlugin plugin)
        {
            string line;
            while ((line = _input.ReadLine()) != null && line.Trim() != "quit")
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                _output.WriteLine("$ " + line);
                var space = line.IndexOf(' ');
                var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    Execute(space < 0 ? line : line.Substring(0, space), argument);
                }
                catch (Exception ex)
                {
                    _output.WriteLine("[plug-in exception] " + ex);
                }
            }
            plugin.Dispose();
            var subscriptions = _cardSlided.Count + _orderChanged.Count + _beforeDeleteOrder.Count + _sessionClosing.Count + _deleteNonPrinted.Count + _deletePrinted.Count;
            _output.WriteLine($"[plug-in disposed] buttons left: {_menuButtons.Count + _orderButtons.Count}, subscriptions left: {subscriptions}");
        }

        private void Execute(string command, string argument)
        {
            switch (command)
            {
                case "new":
                    _current = new Order(_orders.Count + 1, _cashier);
                    _orders.Add(_current);
                    _output.WriteLine($"[order] №{_current.Number} opened");
                    break;
                case "menu":
                    Press(_menuButtons, argument)?.Invoke((this, _host));
                    break;
                case "button":
                    Press(_orderButtons, argument)?.Invoke((_current, this, this));
                    break;
                case "slide":
                    _output.WriteLine("[slide taken] " + _cardSlided.Raise((new CardInputDialogResult(argument), _current, this, this)));
                    break;
                case "pay":
                    _current.Status = OrderStatus.Closed;
                    Changed(_current);
                    break;
                case "delete-lines":
                    var lines = Lines(argument);
                    _deleteNonPrinted.Raise((_current, lines, new IOrderModifierItem[0], _cashier, this));
                    Delete(lines);
                    break;
                case "delete-printed":
                    var printed = Lines(argument);
                    _deletePrinted.Raise((_current, printed, new IOrderModifierItem[0], _host, _cashier, this));
                    Delete(printed);
                    break;
                case "delete-order":
                    _beforeDeleteOrder.Raise((_current, _cashier, this));
                    Delete(Lines(""));
                    _current.Status = OrderStatus.Deleted;
                    Changed(_current);
                    break;
                case "refund":
                    var storno = new Order(_orders.Count + 1, _cashier) { StornedOrderId = _current.Id };
                    storno.Lines.AddRange(_current.Lines.Where(x => !x.Deleted).Select(x => new OrderItem(x.Id, x.Product, x.Price)));
                    _orders.Add(storno);
                    _output.WriteLine($"[order] storno №{storno.Number} of №{_current.Number}");
                    _deletePrinted.Raise((storno, storno.Lines, new IOrderModifierItem[0], _host, _cashier, this));
                    storno.Status = OrderStatus.Closed;
                    Changed(storno);
                    break;
                case "close-session":
                    _sessionClosing.Raise((_host, this));
                    break;
                case "show":
                    _output.WriteLine($"[order] №{_current.Number} {_current.Status}, {_current.Lines.Count(x => !x.Deleted)} line(s)");
                    for (int i = 0; i < _current.Lines.Count; i++)
                        _output.WriteLine($"  {i + 1}) {_current.Lines[i].Product.Name} {_current.Lines[i].Price:0.00}{(_current.Lines[i].Deleted ? " (deleted)" : "")} id={_current.Lines[i].Id}");
                    break;
                default:
                    _output.WriteLine("[unknown command] new, menu, button, slide, pay, delete-lines, delete-printed, delete-order, refund, close-session, show, quit");
                    break;
            }
        }

        private T Press<T>(Dictionary<string, T> buttons, string caption) where T : class
        {
            if (buttons.TryGetValue(caption, out T action))
                return action;
            _output.WriteLine($"[no button] \"{caption}\"; there are: {string.Join(", ", _menuButtons.Keys.Concat(_orderButtons.Keys))}");
            return null;
        }

        /// <summary>The live lines of the current order, or the one whose 1-based position is given.</summary>
        private IReadOnlyCollection<IOrderRootItem> Lines(string position)
        {
            var lines = string.IsNullOrEmpty(position) ? _current.Lines.Where(x => !x.Deleted) : new[] { _current.Lines[int.Parse(position) - 1] };
            return lines.ToList();
        }

        private void Delete(IEnumerable<IOrderRootItem> lines)
        {
            foreach (OrderItem line in lines)
                line.Deleted = true;
            Changed(_current);
        }

        private void Changed(Order order)
        {
            _orderChanged.Raise(new EntityChangedEventArgs<IOrder>(order));
        }

        #endregion

        #region IOperationService

        /// <summary>
        /// Any pin, even an empty one, gives the single cashier, whereas the real front checks the
        /// pin and refuses one it does not know.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin)
        {
            return _cashier;
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            return AddButton(_menuButtons, "plug-ins menu", caption, x => callback(x));
        }

        /// <summary>
        /// iconGeometry is ignored, so the console button has no icon, where the real order screen
        /// draws one from it.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry)
        {
            return AddButton(_orderButtons, "order screen", caption, x => callback(x));
        }

        private IDisposable AddButton<T>(Dictionary<string, T> buttons, string place, string caption, T action)
        {
            buttons.Add(caption, action);
            _output.WriteLine($"[button added] {place}: {caption}");
            return Disposable.Create(() =>
            {
                buttons.Remove(caption);
                _output.WriteLine($"[button removed] {place}: {caption}");
            });
        }

        /// <summary>The menu as the back-office has it now, as a front syncs it from the server.</summary>
        public IReadOnlyList<IProduct> GetAllProducts()
        {
            var url = ConfigurationManager.AppSettings["BackOfficeUrl"];
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                var key = web.DownloadString($"{url}/resto/api/auth?login={ConfigurationManager.AppSettings["BackOfficeLogin"]}&pass={ConfigurationManager.AppSettings["BackOfficePassHash"]}");
                web.Headers.Add(HttpRequestHeader.Cookie, "key=" + key);
                var products = JsonConvert.DeserializeObject<List<MenuProduct>>(web.DownloadString($"{url}/resto/api/v2/entities/products/list"));
                web.DownloadString($"{url}/resto/api/logout?key={key}");
                return products;
            }
        }

        public IProduct GetProductById(Guid productId)
        {
            return GetAllProducts().First(x => x.Id == productId);
        }

        public IOrder GetOrderById(Guid orderId)
        {
            return _orders.First(x => x.Id == orderId);
        }

        /// <summary>
        /// Only the product and the price reach the line. Amount, guest, size, credentials and
        /// course are dropped, so the line keeps no quantity as the real service's line does, and a
        /// null price is stored as 0.
        /// </summary>
        public IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, ICredentials credentials, OrderItemCourse course, decimal? price)
        {
            var line = new OrderItem(Guid.NewGuid(), product, price ?? 0m);
            var target = _orders.First(x => x.Id == order.Id);
            target.Lines.Add(line);
            _output.WriteLine($"[line added] order №{target.Number}: {product.Name} {line.Price:0.00}");
            Changed(target);
            return line;
        }

        public void AddErrorMessage(string message, string source)
        {
            _output.WriteLine($"[error message] {source}: {message}");
        }

        public void AddNotificationMessage(string message, string source)
        {
            _output.WriteLine($"[notification] {source}: {message}");
        }

        /// <summary>
        /// mustBeReady is ignored and the host object is always returned, so this stub never gives
        /// null as the real method can when no ready receipt printer is found.
        /// </summary>
        public IPrinterRef TryGetReceiptChequePrinter(bool mustBeReady)
        {
            return _host;
        }

        /// <summary>
        /// The printer argument is ignored and every document goes to the console. Each top-level
        /// element becomes one line of its text, so nested markup is flattened into that line.
        /// "line" is drawn as 32 dashes and "barcode" is framed by bars.
        /// </summary>
        public void Print(IPrinterRef printer, XElement document)
        {
            _output.WriteLine("[print]");
            foreach (var element in document.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "line":
                        _output.WriteLine(new string('-', 32));
                        break;
                    case "barcode":
                        _output.WriteLine($"||| {element.Value} |||");
                        break;
                    default:
                        _output.WriteLine(element.Value);
                        break;
                }
            }
            _output.WriteLine("[end print]");
        }

        public IRestaurant GetHostRestaurant() => _host;

        public ITerminalsGroup GetHostTerminalsGroup() => _host;

        public ITerminal GetHostTerminal() => _host;

        #endregion

        #region INotificationService, ILog, IIntegrationService

        public INotificationWithResult<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager vm)> OrderEditCardSlided => _cardSlided;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder => _beforeDeleteOrder;
        public IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing => _sessionClosing;
        public IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IUser user, IViewManager vm)> BeforeDeleteNonPrintedItems => _deleteNonPrinted;
        public IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IDeletionMethod method, IUser user, IViewManager vm)> BeforeDeletePrintedItems => _deletePrinted;

        public void Info(string message) => _output.WriteLine("[log info] " + message);

        public void Warn(string message) => _output.WriteLine("[log warn] " + message);

        public void Error(string message) => _output.WriteLine("[log error] " + message);

        public void Error(string message, Exception exception) => _output.WriteLine($"[log error] {message} {exception}");

        public string GetDataStorageDirectoryPath() => _dataDirectory;

        #endregion

        #region IViewManager: each dialog prints its text and reads the cashier's answer; an empty answer cancels

        private string Ask(string prompt)
        {
            _output.WriteLine(prompt);
            var answer = _input.ReadLine()?.Trim() ?? "";
            _output.WriteLine("> " + answer);
            return answer;
        }

        /// <summary>
        /// selectedIndex and width are ignored, so nothing is preselected. An empty, non-numeric or
        /// out-of-range answer gives -1.
        /// </summary>
        public int ShowChooserPopup(string title, IReadOnlyList<string> buttons, int selectedIndex, ButtonWidth width)
        {
            var answer = Ask($"[choose] {title}\n" + string.Join("\n", buttons.Select((x, i) => $"  {i}) {x}")));
            return int.TryParse(answer, out int index) && index >= 0 && index < buttons.Count ? index : -1;
        }

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes types)
        {
            while (true)
            {
                var answer = Ask($"[input {types}] {title}");
                if (answer.Length == 0)
                    return null;
                if (types == InputDialogTypes.CardReader)
                    return new CardInputDialogResult(answer);
                if (int.TryParse(answer, out int number))
                    return new NumberInputDialogResult(number);
            }
        }

        /// <summary>The phone tab when shown; else "barcode ..." on the barcode tab, anything else as a card track.</summary>
        public IInputDialogResult ShowExtendedInputDialog(string title, string hint, ExtendedInputDialogSettings settings)
        {
            var answer = Ask($"[input extended] {title}: {hint}");
            if (answer.Length == 0)
                return null;
            if (settings.EnablePhone)
                return new PhoneInputDialogResult(answer);
            if (settings.EnableBarcode && (answer.StartsWith("barcode ") || !settings.EnableCardSlider))
                return new BarcodeInputDialogResult(answer.Replace("barcode ", ""));
            return new CardInputDialogResult(answer);
        }

        public bool ShowYesNoPopup(string title, string message)
        {
            return Ask($"[yes/no] {title}: {message}") == "y";
        }

        public bool? ShowYesNoCancelPopup(string title, string message)
        {
            var answer = Ask($"[yes/no/cancel] {title}: {message}");
            return answer == "y" ? true : answer == "n" ? (bool?)false : null;
        }

        public void ShowOkPopup(string title, string message) => _output.WriteLine($"[popup] {title}: {message}");

        public void ChangeProgressBarMessage(string message) => _output.WriteLine("[progress] " + message);

        #endregion
    }

    /// <summary>A host notification: handlers run in turn until one takes the event.</summary>
    public class Notification<T> : IObservable<T>, INotificationWithResult<T>
    {
        private readonly List<Func<T, bool>> _handlers = new List<Func<T, bool>>();

        public int Count => _handlers.Count;

        public IDisposable Subscribe(IObserver<T> observer) => Subscribe(x => { observer.OnNext(x); return false; });

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            _handlers.Add(handler);
            return Disposable.Create(() => _handlers.Remove(handler));
        }

        public bool Raise(T value) => _handlers.ToList().Any(x => x(value));
    }

    public class Order : IOrder
    {
        public Order(int number, IUser cashier)
        {
            Number = number;
            Cashier = cashier;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; }
        public OrderStatus Status { get; set; } = OrderStatus.New;
        public Guid? StornedOrderId { get; set; }
        public IUser Cashier { get; }
        public IReadOnlyList<IOrderGuestItem> Guests { get; } = new[] { new Guest() };
        public List<OrderItem> Lines { get; } = new List<OrderItem>();
        public IReadOnlyList<IOrderRootItem> Items => Lines;
    }

    public class OrderItem : IOrderProductItem
    {
        public OrderItem(Guid id, IProduct product, decimal price)
        {
            Id = id;
            Product = product;
            Price = price;
        }

        public Guid Id { get; }
        public bool Deleted { get; set; }
        public IProduct Product { get; }
        public decimal Price { get; }
    }

    public class Guest : IOrderGuestItem
    {
    }

    public class User : IUser, ICredentials
    {
        public User(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class MenuProduct : IProduct
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("num")]
        public string Number { get; set; }
    }

    /// <summary>This terminal, its restaurant and group, its receipt printer and its way of deleting printed lines.</summary>
    public class HostObject : IRestaurant, ITerminalsGroup, ITerminal, IPrinterRef, IReceiptPrinter, IDeletionMethod
    {
        public string CompanyName => "Ресторан стенда";
        public Guid Id { get; } = Guid.NewGuid();
        public string Name => "Касса-1";
    }
}
