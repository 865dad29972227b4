/*
 * Keeps one guest-screen context object in step with the current front-office screen and the order
 * on it, and publishes that object to subscribers when its JSON form changes. Screen notifications
 * arrive on the thread pool and run through _screenChangeExecutor. When a screen carries a
 * non-delivery order, a subscription to that order's throttled change events, merged with loyalty
 * events, is created, and each event rebuilds the context through _changeContextExecutor.
 * ChangeContext and ChangeLoyaltyContext both change GuestScreenContext and then call
 * NotifyChanged, which publishes only when the serialized JSON differs from the last published
 * copy. SendContext pushes the current context to a terminal component as a task.
 */
namespace Plugin.App.Services
{
    using Newtonsoft.Json;
    using Plugin.App.Enums;
    using Plugin.App.Interfaces;
    using Plugin.App.Models;
    using Plugin.App.Models.GuestScreen;
    using Plugin.Sdk.Services;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Screens;
    using Serilog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using TerminalService.Sdk.Interfaces;
    using GuestScreenConfig = Plugin.App.Models.Config.GuestScreenConfig;
    using Plugin.Sdk.Extensions;

    public class ContextService : IDisposable, IContextService
    {
        /// <summary>
        /// Used twice by WaitOrderClosing: 5 × 4 = 20 polls of 250 ms give a wait of up to 5 s, and
        /// once the order is seen closed there is a further 5 s pause.
        /// </summary>
        private const int OrderClosingWaitingTimeSec = 5;
        /// <summary>
        /// Within any 400 ms burst of changes to the tracked order, only the last change reaches
        /// ChangeContext.
        /// </summary>
        private readonly TimeSpan _orderChangedThrottleValue = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// True only while WaitOrderClosing runs. During that time ChangeContext reports the pay
        /// screen instead of the actual current screen.
        /// </summary>
        private bool _isPaymentProcessing;

        private readonly Guid _terminalId;

        private readonly SyncLastCallExecutor _screenChangeExecutor;
        /// <summary>
        /// Shared by ChangeContext and ChangeLoyaltyContext, so both paths that rewrite the context
        /// go through the same executor.
        /// </summary>
        private readonly SyncLastCallExecutor _changeContextExecutor;
        private readonly CompositeDisposable _subscription = new CompositeDisposable();
        /// <summary>
        /// Fed only by NotifyChanged, and always with the same GuestScreenContext instance rather
        /// than a copy.
        /// </summary>
        private readonly ISubject<GuestScreenContext> _contextChanged = new Subject<GuestScreenContext>();
        private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
        private readonly ITerminalService _terminalService;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly ILoyaltyService _loyaltyService;
        private readonly ILogger _logger;

        /// <summary>
        /// Null while no order is tracked. OnScreenChanged creates a new order subscription only
        /// when this is null.
        /// </summary>
        private IDisposable _orderSubscription;
        /// <summary>
        /// Read by ChangeContext to fill CurrentIikoScreen, so it must be set before any
        /// ChangeContext call from the screen path.
        /// </summary>
        private IScreen _currentScreen;
        /// <summary>
        /// Snapshot of the last published context, compared by NotifyChanged to suppress emissions
        /// that would change nothing.
        /// </summary>
        private string _lastContextJson;
        public GuestScreenContext GuestScreenContext { get; private set; }

        public IObservable<GuestScreenContext> ContextChanged => _contextChanged.AsObservable();

        public ContextService(
            RemoteConfigurationService<GuestScreenConfig> configurationService,
            ITerminalService terminalService,
            INotificationService notificationService,
            IDeviceService deviceService,
            IOperationService operationService,
            ILoyaltyService loyaltyService,
            ILogger logger)
        {
            _terminalService = terminalService;
            _configurationService = configurationService;
            _notificationService = notificationService;
            _operationService = operationService;
            _loyaltyService = loyaltyService;
            _logger = logger;

            _screenChangeExecutor = new SyncLastCallExecutor(_logger, "OnScreenChanged");
            _changeContextExecutor = new SyncLastCallExecutor(_logger, "ChangeContext");

            // ObserveOn moves the handler to the thread pool, so the blocking wait in
            // WaitOrderClosing does not run on the thread that raised the notification.
            _subscription.Add(_notificationService.ScreenChanged
                .ObserveOn(ThreadPoolScheduler.Instance)
                .Subscribe(OnScreenChanged));

            _terminalId = deviceService.TryGetDeviceGuid();
            GuestScreenContext = new GuestScreenContext
            {
                TerminalId = _terminalId
            };
            // Fills the greeting without a client name. For example, a configured greeting
            // "Welcome" becomes "Welcome!".
            SetUiConstants(null);
            // Seeding the snapshot here means a later NotifyChanged publishes only if something
            // differs from this initial state.
            _lastContextJson = JsonConvert.SerializeObject(GuestScreenContext);
        }

        /// <summary>
        /// Sends the current context as a "gs_update_context" task to the given terminal component,
        /// with retries turned off.
        /// </summary>
        public void SendContext(Guid terminalId, string componentKey)
        {
            _terminalService.CreateTaskAsync(
                terminalId: terminalId,
                componentKey: componentKey,
                taskType: "gs_update_context",
                data: GuestScreenContext,
                useRetry: false);
        }

        /// <summary>
        /// Records the new screen and attaches order tracking or clears it. A delivery order or a
        /// screen without an order ends tracking and empties the context.
        /// </summary>
        private void OnScreenChanged(IScreen screen)
        {
            _logger.Debug("Current Screen: {0}", screen.GetType().Name);

            _screenChangeExecutor.Execute(() =>
            {
                _currentScreen = screen;

                // nameof(IOrderPayScreen).Substring(1) gives "OrderPayScreen", the value
                // ChangeContext stores. If the context last showed that screen and the new screen
                // has a different order (or none), the handler first waits for the paid order to
                // close.
                if (GuestScreenContext.CurrentIikoScreen == nameof(IOrderPayScreen).Substring(1))
                {
                    if ((screen as IScreenWithOrder)?.Order?.Id != GuestScreenContext.Order.Id)
                    {
                        WaitOrderClosing();
                    }
                }

                if (screen is IScreenWithOrder screenWithOrder)
                {
                    // Delivery orders are not shown: tracking stops, the context is reset to no
                    // order, and the handler exits.
                    if (screenWithOrder.Order is IDeliveryOrder)
                    {
                        TryClearOrderSubscription();
                        return;
                    }

                    // Drops any previous order subscription but keeps the context, so
                    // ChangeContext below replaces the old order directly instead of first
                    // reporting no order. Afterwards the field is null unless disposal threw.
                    TryClearOrderSubscription(false);

                    if (_orderSubscription == null)
                    {
                        _logger.Information("Начата работа с заказом {Num}:{Id}", screenWithOrder.Order.Number, screenWithOrder.Order.Id);

                        // Creates a placeholder order with an empty client and loyalty only when
                        // the context has no order yet.
                        InitializeOrder();
                        if (screenWithOrder.Order != null)
                        {
                            ChangeContext(_operationService.TryGetOrderById(screenWithOrder.Order.Id));
                            // Order changes are boxed to object so they can be merged with loyalty
                            // events. Only changes to this screen's order id are kept, and only
                            // they are throttled. Loyalty events pass straight through, and each
                            // event is sent to the matching updater by its runtime type.
                            _orderSubscription = _notificationService.OrderChanged
                                .Select(args => (object)args.Entity)
                                .Where(o => ((IOrder)o).Id.Equals(screenWithOrder.Order.Id))
                                .Throttle(_orderChangedThrottleValue)
                                .Merge(
                                    _loyaltyService.LoyaltyChanged.Select(data => (object)data)
                                )
                                .Subscribe(evt =>
                                {
                                    if (evt is IOrder order)
                                    {
                                        _logger.Debug("Сработало событие изменения заказа");
                                        ChangeContext(order);
                                    }
                                    else if (evt is LoyaltyData loyalty)
                                    {
                                        _logger.Debug("Сработало событие изменения лояльности");
                                        ChangeLoyaltyContext(loyalty);
                                    }
                                });
                        }
                        else
                        {
                            _logger.Error("Order was null");
                        }
                    }

                    return;
                }

                // Any screen without an order ends order tracking and clears the order from the
                // context.
                TryClearOrderSubscription();

            }, screen.GetType().Name);
        }

        /// <summary>
        /// Blocks the calling thread while it polls the context's order status every 250 ms. The
        /// status is refreshed by order events on other threads. Example: if Closed is seen at the
        /// third poll, the wait is about 0.5 s plus 5 s. If the order never closes, it gives up
        /// after about 5 s.
        /// </summary>
        private void WaitOrderClosing()
        {
            _isPaymentProcessing = true;
            int numIter = OrderClosingWaitingTimeSec * 4;
            for (int i = 0; i < numIter; ++i)
            {
                if (GuestScreenContext.Order.Status == OrderStatus.Closed)
                {
                    Thread.Sleep(OrderClosingWaitingTimeSec * 1000);
                    break;
                }
                Thread.Sleep(250);
            }
            _isPaymentProcessing = false;
        }

        /// <summary>
        /// Replaces the loyalty data and recomputes the discount as applied discounts plus the
        /// loyalty expected discount. For example, applied 100 and expected 30 give 130. It does
        /// nothing when there is no order in the context.
        /// </summary>
        private void ChangeLoyaltyContext(LoyaltyData loyalty)
        {
            _changeContextExecutor.Execute(() =>
            {
                if (GuestScreenContext?.Order == null)
                {
                    return;
                }

                GuestScreenContext.Order.Loyalty = loyalty;

                if (GuestScreenContext?.Order?.Id != null)
                {
                    var order = _operationService.TryGetOrderById(GuestScreenContext.Order.Id);
                    if (order != null)
                    {
                        GuestScreenContext.Order.DiscountAmount = GetDiscountAmount(order) + loyalty.ExceptedDiscount;
                    }
                }

                NotifyChanged();
            }, "ChangeLoyaltyContext");
        }

        /// <summary>
        /// Acts only when a subscription exists. When clearContext is true, the context is first
        /// reset to no order. Any exception is logged and not rethrown.
        /// </summary>
        private void TryClearOrderSubscription(bool clearContext = true)
        {
            try
            {
                if (_orderSubscription != null)
                {
                    _logger.Information("Закончена работа с заказом, произошла отписка от контекста заказа");

                    if (clearContext)
                    {
                        ChangeContext(null);
                    }

                    _orderSubscription?.Dispose();
                    _orderSubscription = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Произошла ошибка: {ErMsg}", e.Message);
            }
        }

        /// <summary>
        /// Reads the configuration on every call. With no name the greeting becomes "Hello!"; with
        /// "Ann Lee" it becomes "Hello, Ann Lee!". Promo and logo images are copied from the same
        /// configuration.
        /// </summary>
        private void SetUiConstants(string clientName)
        {
            var config = _configurationService.Get();
            var uiConstants = config.UiConstants;
            GuestScreenContext.GreetingText = string.IsNullOrWhiteSpace(clientName)
                ? uiConstants.GreetingText + "!"
                : uiConstants.GreetingText + ", " + clientName + "!";
            GuestScreenContext.GreetingPromoImages = uiConstants.GreetingPromoImages;
            GuestScreenContext.GreetingLogoImage = uiConstants.GreetingLogoImage;
        }

        /// <summary>
        /// Rebuilds the order part of the context from the given order, or clears it when the order
        /// is null, and then publishes it if it changed.
        /// </summary>
        private void ChangeContext(IOrder order)
        {
            _changeContextExecutor.Execute(() =>
            {
                try
                {
                    if (_isPaymentProcessing)
                    {
                        GuestScreenContext.CurrentIikoScreen = nameof(IOrderPayScreen).Substring(1);
                    }
                    else
                    {
                        GuestScreenContext.CurrentIikoScreen = _currentScreen.GetType().Name;
                    }

                    // Resets the greeting to the nameless form. GetClientInfo later puts the
                    // customer's name back when the order has one, so the greeting always follows
                    // the current customer.
                    SetUiConstants(null);
                    if (order == null)
                    {
                        GuestScreenContext.OrderOpened = false;
                        GuestScreenContext.Order = null;
                    }
                    else
                    {
                        GuestScreenContext.OrderOpened = true;
                        // A new Order object replaces the old one on every call, so the loyalty
                        // and discount values set by ChangeLoyaltyContext are recomputed from the
                        // source order.
                        GuestScreenContext.Order = new Order
                        {
                            Id = order.Id,
                            Number = order.Number,
                            Status = order.Status,
                            OrderItems = GetItemsFromOrder(order),
                            DiscountAmount = GetDiscountAmount(order),
                            Client = GetClientInfo(order),
                            Loyalty = _loyaltyService.GetLoyaltyContext(order)
                        };

                        // The loyalty expected discount is added only off the pay screen. For
                        // example, applied 50 with expected 20 shows 70 before payment and 50 on
                        // the pay screen.
                        if (GuestScreenContext.CurrentIikoScreen != nameof(IOrderPayScreen).Substring(1) && 
                            GuestScreenContext.Order?.Loyalty?.ExceptedDiscount != 0)
                        {
                            GuestScreenContext.Order.DiscountAmount += GuestScreenContext.Order.Loyalty.ExceptedDiscount;
                        }
                    }

                    NotifyChanged();
                }
                catch (Exception e)
                {
                    // The failure is logged and not rethrown. The context may be left partly
                    // updated, and no notification is sent for this call.
                    _logger
                        .WithoutSentry()
                        .Error(e, "При получении контекста для заказа {Num}:{Id} произошла ошибка: {ErMsg}", order.Number, order.Id, e.Message);
                }

            }, order?.Number.ToString() ?? "null order");
        }

        /// <summary>
        /// Guarantees a non-null Order, with a non-null Client and Loyalty, before tracking starts,
        /// without overwriting an existing one.
        /// </summary>
        private void InitializeOrder()
        {
            if (GuestScreenContext.Order == null)
            {
                GuestScreenContext.Order = new Order
                {
                    Client = new Client(),
                    Loyalty = new LoyaltyData()
                };
            }
        }

        /// <summary>
        /// Sums the DiscountSum of every applied discount. A null collection gives 0.
        /// </summary>
        private decimal GetDiscountAmount(IOrder order)
        {
            return order.AppliedDiscounts?.Sum(x => x.DiscountSum) ?? 0;
        }

        /// <summary>
        /// Serializes the whole context and publishes it only when the JSON differs from the last
        /// published copy or when force is true. The snapshot is updated only when something is
        /// published.
        /// </summary>
        public void NotifyChanged(bool force = false)
        {
            var newContextJson = JsonConvert.SerializeObject(GuestScreenContext);

            if (newContextJson != _lastContextJson || force)
            {
                _contextChanged.OnNext(GuestScreenContext);
                _lastContextJson = newContextJson;
            }
        }

        /// <summary>
        /// Returns null when the order has no customer. Otherwise it also sets the greeting to the
        /// customer's first name and surname.
        /// </summary>
        private Client GetClientInfo(IOrder order)
        {
            var customer = GetClient(order);
            if (customer == null)
            {
                return null;
            }

            SetUiConstants($"{customer.Name} {customer.Surname}");

            return new Client()
            {
                Name = customer.Name,
                Surname = customer.Surname,
                CardNumber = customer.CardNumber,
                PhoneNumber = customer.Phones?.FirstOrDefault(x => x.IsMain)?.Value
            };
        }

        private IClient GetClient(IOrder order)
        {
            // Only the first customer id is used. When the order has none, FirstOrDefault yields
            // the default value and no lookup is made.
            var customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
            {
                return null;
            }

            return _operationService.TryGetClientById(customerId);
        }

        /// <summary>
        /// Maps non-deleted product, service and compound items. Items of any other kind, or items
        /// whose mapping throws, are logged or skipped and left out. A null Items collection yields
        /// null, not an empty list.
        /// </summary>
        private List<OrderItem> GetItemsFromOrder(IOrder order)
        {
            return order.Items?
                .Where(item => !item.Deleted)
                .Select(item =>
                {
                    try
                    {
                        switch (item)
                        {
                            case IOrderProductItem p:
                                return new OrderItem
                                {
                                    ItemType = OrderItemType.Product,
                                    Primary = new ProductItem
                                    {
                                        Name = p.Product.Name,
                                        Price = p.Price,
                                        Quantity = (int)p.Amount
                                    },
                                    Modifiers = GetModifiers(p.AssignedModifiers)
                                };
                            case IOrderServiceItem s:
                                return new OrderItem
                                {
                                    ItemType = OrderItemType.Service,
                                    Primary = new ProductItem
                                    {
                                        Name = s.Service.Name,
                                        Price = s.Price,
                                        Quantity = 1
                                    }
                                };
                            // Each half of a compound item keeps its own modifiers, while the
                            // common modifiers go on the item itself. A missing component yields a
                            // null name and a price of 0.
                            case IOrderCompoundItem cmp:
                                return new OrderItem
                                {
                                    ItemType = OrderItemType.Compound,
                                    Primary = new ProductItem
                                    {
                                        Name = cmp.PrimaryComponent?.Product?.Name,
                                        Price = (cmp.PrimaryComponent?.Price).GetValueOrDefault(),
                                        Quantity = 1,
                                        Modifiers = GetModifiers(cmp.PrimaryComponent?.Modifiers)
                                    },
                                    Secondary = new ProductItem
                                    {
                                        Name = cmp.SecondaryComponent?.Product?.Name,
                                        Price = (cmp.SecondaryComponent?.Price).GetValueOrDefault(),
                                        Quantity = 1,
                                        Modifiers = GetModifiers(cmp.SecondaryComponent?.Modifiers)
                                    },
                                    Modifiers = GetModifiers(cmp.CommonModifiers)
                                };
                            default:
                                return null;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Ошибка при обработке позиции {@Item}. Сообщение ошибки: {ErMsg}", item, e.Message);
                        return null;
                    }
                })
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Returns null for a null or empty list. If every modifier is deleted, the result is an
        /// empty list instead.
        /// </summary>
        private List<ModifierItem> GetModifiers(IReadOnlyList<IOrderModifierItem> modifiers)
        {
            if (modifiers == null || modifiers.Count < 1)
            {
                return null;
            }

            return modifiers.Where(x => !x.Deleted).Select(x => new ModifierItem
            {
                Name = x.Product?.Name,
                Price = x.Price,
                Quantity = (int)x.Amount
            }).ToList();
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _orderSubscription?.Dispose();
        }
    }
}
