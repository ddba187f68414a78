// Stand-in for the host's plug-in SDK (Resto.Front.Api): the entry points the plug-in calls.
// What the host implements stays an interface here; stubs/FrontHost implements it.
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api
{
    /// <summary>The services the host hands to a plug-in before constructing it.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static ILog Log { get; private set; }
        public static IIntegrationService Integration { get; private set; }

        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log, IIntegrationService integration)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            Integration = integration;
        }
    }

    /// <summary>A plug-in's main class; the host constructs it and disposes it on unload.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry);
        IReadOnlyList<IProduct> GetAllProducts();
        IProduct GetProductById(Guid productId);
        IOrder GetOrderById(Guid orderId);
        IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize productSize, ICredentials credentials, OrderItemCourse course, decimal? price);
        void AddErrorMessage(string message, string source);
        void AddNotificationMessage(string message, string source);
        IPrinterRef TryGetReceiptChequePrinter(bool mustBeReady);
        void Print(IPrinterRef printer, XElement document);
        IRestaurant GetHostRestaurant();
        ITerminalsGroup GetHostTerminalsGroup();
        ITerminal GetHostTerminal();
    }

    public interface INotificationService
    {
        /// <summary>A card slid or a barcode scanned on the order edit screen; a handler answers whether it took it.</summary>
        INotificationWithResult<(CardInputDialogResult card, IOrder order, IOperationService os, IViewManager vm)> OrderEditCardSlided { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder order, IUser user, IViewManager vm)> BeforeDeleteOrder { get; }
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IUser user, IViewManager vm)> BeforeDeleteNonPrintedItems { get; }
        IObservable<(IOrder order, IReadOnlyCollection<IOrderRootItem> items, IReadOnlyCollection<IOrderModifierItem> modifiers, IDeletionMethod method, IUser user, IViewManager vm)> BeforeDeletePrintedItems { get; }
    }

    public interface INotificationWithResult<T>
    {
        IDisposable Subscribe(Func<T, bool> handler);
    }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IRestaurant
    {
        string CompanyName { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminal
    {
        string Name { get; }
    }
}
