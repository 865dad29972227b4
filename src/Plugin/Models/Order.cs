/*
 * Order as shown to the guest: its id, number, status, lines, total discount, guest and loyalty
 * data. The loyalty data carries its own OrderId.
 */
namespace Plugin.App.Models
{
    using System;
    using System.Collections.Generic;
    using Resto.Front.Api.Data.Orders;

    public class Order
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public OrderStatus Status { get; set; }

        public List<OrderItem> OrderItems { get; set; }

        public decimal DiscountAmount { get; set; }

        public Client Client { get; set; }

        public LoyaltyData Loyalty { get; set; }
    }
}
