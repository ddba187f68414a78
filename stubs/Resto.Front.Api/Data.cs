// Stand-in for the host's plug-in SDK (Resto.Front.Api.Data.*): the data the plug-in reads.
using Resto.Front.Api.Data.Security;
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module a plug-in needs; the host checks it before loading the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
    }

    public interface IProductSize
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum OrderItemCourse
    {
        DEFAULT_COURSE
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        Guid? StornedOrderId { get; }
        IUser Cashier { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IOrderGuestItem
    {
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
    }

    public interface IOrderModifierItem
    {
    }

    public interface IDeletionMethod
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
        string Name { get; }
    }
}
