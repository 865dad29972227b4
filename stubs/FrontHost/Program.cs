// Example host: does iikoFront's part for GuestScreenPlugin and plays one cashier session.
namespace FrontHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Plugin.App;
    using LoyaltyData = Plugin.App.Models.LoyaltyData;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Screens;
    using Resto.Front.Api.StandIn;
    using Serilog.Core;
    using TerminalService.Sdk.Interfaces;

    public static class Program
    {
        public static void Main()
        {
            var host = new Host { ConfigsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configs") };
            host.Start();
            var app = new TerminalServiceClient(new Guid("5b0c6a4e-1f2d-4c3b-9a8e-7d6f5e4c3b2a"), "guest-screen-app", Logger.None);
            app.TasksReceived.Subscribe(task => Console.WriteLine($"Приложение получило {task.TaskType}: {task.Data}"));

            using (new GuestScreenPlugin())
            {
                var client = new Client { Name = "Анна", Surname = "Петрова", Phones = new[] { new Phone { IsMain = true, Value = "+79111111111" } } };
                host.Clients[client.Id] = client;
                var items = new List<IOrderItem>
                {
                    new OrderProductItem { Product = new Product { Name = "Пиво" }, Amount = 2, AssignedModifiers = new[] { new OrderProductItem { Product = new Product { Name = "Лимон" } } } },
                    new OrderServiceItem { Service = new Product { Name = "Обслуживание" } },
                    new OrderCompoundItem { PrimaryComponent = new OrderCompoundItemComponent { Product = new Product { Name = "Пицца: сыр" } } },
                    new OrderProductItem { Deleted = true }
                };
                var order = new Order { Items = items, AppliedDiscounts = new[] { new DiscountItem { DiscountSum = 50 } }, CustomerIds = new[] { client.Id } };
                host.Orders[order.Id] = order;

                Step("Открыт заказ", 2, () => host.Show(new OrderEditScreen { Order = order }));
                Step("Лояльность", 2, () => app.CreateTaskAsync(host.Id, "iiko-braleria-guest-screen", "gs_update_loyalty", new LoyaltyData { OrderId = order.Id, ExceptedDiscount = 30 }, false));
                Step("Добавлена позиция", 2, () =>
                {
                    items.Add(new OrderProductItem { Product = new Product { Name = "Чипсы" } });
                    host.Change(order);
                });
                Step("Экран оплаты", 2, () => host.Show(new OrderPayScreen { Order = order }));
                Step("Заказ закрыт", 2, () =>
                {
                    order.Status = OrderStatus.Closed;
                    host.Change(order);
                });
                Step("Экран без заказа", 12, () => host.Show(new MainScreen()));
                Step("Заказ доставки", 2, () => host.Show(new OrderEditScreen { Order = new DeliveryOrder() }));
            }
        }

        private static void Step(string name, int seconds, Action action)
        {
            Console.WriteLine($"== {name}");
            action();
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
    }
}
