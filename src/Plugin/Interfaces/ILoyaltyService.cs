/*
 * Contract for looking up loyalty data per order, plus a stream of loyalty updates.
 */
namespace Plugin.App.Interfaces
{
    using System;
    using Plugin.App.Models;
    using Resto.Front.Api.Data.Orders;

    public interface ILoyaltyService
    {
        IObservable<LoyaltyData> LoyaltyChanged { get; }

        LoyaltyData GetLoyaltyContext(IOrder order);
    }
}
