// Stand-in for Resto.Front.Api, the API of iikoFront (the host program): the members this plug-in uses, and plain host classes.
namespace Resto.Front.Api
{
    using System;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Screens;

    public interface IFrontPlugin : IDisposable
    {
    }

    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }

    public static class PluginContext
    {
        public static INotificationService Notifications { get; set; }

        public static IOperationService Operations { get; set; }

        public static IIntegrationService Integration { get; set; }
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }

        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    public interface IOperationService
    {
        IOrder TryGetOrderById(Guid orderId);

        IClient TryGetClientById(Guid clientId);

        ITerminal GetHostTerminal();
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface ITerminal
    {
        Guid Id { get; }
    }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity) => Entity = entity;

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    using Resto.Front.Api.Data.Orders;

    public interface IScreen
    {
    }

    public interface IScreenWithOrder : IScreen
    {
        IOrder Order { get; }
    }

    public interface IOrderPayScreen : IScreenWithOrder
    {
    }
}

namespace Resto.Front.Api.Data.Orders
{
    using System;
    using System.Collections.Generic;

    public enum OrderStatus
    {
        New,
        Closed
    }

    public interface IProduct
    {
        string Name { get; }
    }

    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        IReadOnlyList<IOrderItem> Items { get; }

        IReadOnlyList<IDiscountItem> AppliedDiscounts { get; }

        IReadOnlyList<Guid> CustomerIds { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
    }

    public interface IOrderItem
    {
        bool Deleted { get; }
    }

    public interface IOrderModifierItem : IOrderItem
    {
        IProduct Product { get; }

        decimal Price { get; }

        decimal Amount { get; }
    }

    public interface IOrderProductItem : IOrderModifierItem
    {
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderItem
    {
        IProduct Service { get; }

        decimal Price { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }

        decimal Price { get; }

        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }

        IOrderCompoundItemComponent SecondaryComponent { get; }

        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IDiscountItem
    {
        decimal DiscountSum { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    using System.Collections.Generic;

    public interface IPhone
    {
        bool IsMain { get; }

        string Value { get; }
    }

    public interface IClient
    {
        string Name { get; }

        string Surname { get; }

        string CardNumber { get; }

        IReadOnlyList<IPhone> Phones { get; }
    }
}

namespace Resto.Front.Api.StandIn
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Subjects;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Screens;

    public class Host : INotificationService, IOperationService, IIntegrationService, ITerminal
    {
        private readonly Subject<IScreen> _screens = new Subject<IScreen>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orders = new Subject<EntityChangedEventArgs<IOrder>>();

        public Guid Id { get; set; } = Guid.NewGuid();

        public string ConfigsDirectory { get; set; }

        public Dictionary<Guid, IOrder> Orders { get; } = new Dictionary<Guid, IOrder>();

        public Dictionary<Guid, IClient> Clients { get; } = new Dictionary<Guid, IClient>();

        public IObservable<IScreen> ScreenChanged => _screens;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orders;

        public void Start()
        {
            PluginContext.Notifications = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
        }

        public void Show(IScreen screen) => _screens.OnNext(screen);

        public void Change(IOrder order)
        {
            Orders[order.Id] = order;
            _orders.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        public IOrder TryGetOrderById(Guid orderId) => Orders.TryGetValue(orderId, out var order) ? order : null;

        public IClient TryGetClientById(Guid clientId) => Clients.TryGetValue(clientId, out var client) ? client : null;

        public ITerminal GetHostTerminal() => this;

        public string GetConfigsDirectoryPath() => ConfigsDirectory;
    }

    public class MainScreen : IScreen
    {
    }

    public class OrderEditScreen : IScreenWithOrder
    {
        public IOrder Order { get; set; }
    }

    public class OrderPayScreen : IOrderPayScreen
    {
        public IOrder Order { get; set; }
    }

    public class Product : IProduct
    {
        public string Name { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public int Number { get; set; }

        public OrderStatus Status { get; set; }

        public IReadOnlyList<IOrderItem> Items { get; set; } = new List<IOrderItem>();

        public IReadOnlyList<IDiscountItem> AppliedDiscounts { get; set; } = new List<IDiscountItem>();

        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    public class OrderProductItem : IOrderProductItem
    {
        public bool Deleted { get; set; }

        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; } = 1;

        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; }
    }

    public class OrderServiceItem : IOrderServiceItem
    {
        public bool Deleted { get; set; }

        public IProduct Service { get; set; }

        public decimal Price { get; set; }
    }

    public class OrderCompoundItemComponent : IOrderCompoundItemComponent
    {
        public IProduct Product { get; set; }

        public decimal Price { get; set; }

        public IReadOnlyList<IOrderModifierItem> Modifiers { get; set; }
    }

    public class OrderCompoundItem : IOrderCompoundItem
    {
        public bool Deleted { get; set; }

        public IOrderCompoundItemComponent PrimaryComponent { get; set; }

        public IOrderCompoundItemComponent SecondaryComponent { get; set; }

        public IReadOnlyList<IOrderModifierItem> CommonModifiers { get; set; }
    }

    public class DiscountItem : IDiscountItem
    {
        public decimal DiscountSum { get; set; }
    }

    public class Phone : IPhone
    {
        public bool IsMain { get; set; }

        public string Value { get; set; }
    }

    public class Client : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string Surname { get; set; }

        public string CardNumber { get; set; }

        public IReadOnlyList<IPhone> Phones { get; set; }
    }
}
