/*
 * Keeps the latest loyalty data for each order, fed by terminal-service tasks of type
 * gs_update_loyalty. Each task's JSON is parsed and stored under its OrderId, replacing any
 * earlier entry, and then published on LoyaltyChanged. A lookup for an order with no stored entry
 * returns an empty LoyaltyData for that order.
 */
namespace Plugin.App.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using Newtonsoft.Json;
    using Plugin.App.Interfaces;
    using Plugin.App.Models;
    using Resto.Front.Api.Data.Orders;
    using TerminalService.Sdk.Interfaces;

    public class LoyaltyService : ILoyaltyService, IDisposable
    {
        private readonly ConcurrentDictionary<Guid, LoyaltyData> _loyalty = new ConcurrentDictionary<Guid, LoyaltyData>();
        private readonly ISubject<LoyaltyData> _loyaltyChanged = new Subject<LoyaltyData>();
        private readonly IDisposable _subscription;

        public LoyaltyService(ITerminalService terminalService)
        {
            _subscription = terminalService.TasksReceived
                .Where(task => task.TaskType == "gs_update_loyalty")
                .Subscribe(task =>
                {
                    var loyalty = JsonConvert.DeserializeObject<LoyaltyData>(task.Data);
                    // The value is stored before it is published. This way a subscriber that calls
                    // GetLoyaltyContext from the notification already sees the new value.
                    _loyalty[loyalty.OrderId] = loyalty;
                    _loyaltyChanged.OnNext(loyalty);
                });
        }

        /// <summary>
        /// AsObservable hides the subject, so callers can subscribe but cannot push values into it.
        /// </summary>
        public IObservable<LoyaltyData> LoyaltyChanged => _loyaltyChanged.AsObservable();

        /// <summary>
        /// An unknown order gets a fresh object with its OrderId and an ExceptedDiscount of 0, so
        /// the result is never null. Nothing is stored for such an order.
        /// </summary>
        public LoyaltyData GetLoyaltyContext(IOrder order) =>
            _loyalty.TryGetValue(order.Id, out var loyalty) ? loyalty : new LoyaltyData { OrderId = order.Id };

        /// <summary>
        /// Disposing only ends the task subscription; the stored data stays.
        /// </summary>
        public void Dispose() => _subscription.Dispose();
    }
}
