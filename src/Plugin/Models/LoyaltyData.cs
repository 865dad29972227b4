/*
 * Loyalty update for one order, received as JSON in gs_update_loyalty tasks.
 */
namespace Plugin.App.Models
{
    using System;

    public class LoyaltyData
    {
        public Guid OrderId { get; set; }

        public decimal ExceptedDiscount { get; set; }
    }
}
