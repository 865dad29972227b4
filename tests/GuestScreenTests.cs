namespace Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Windows.Threading;
    using LazyCache;
    using Newtonsoft.Json;
    using Plugin.App;
    using Plugin.App.Interfaces;
    using Plugin.App.Models.GuestScreen;
    using Plugin.App.Services;
    using Plugin.App.Workers;
    using Plugin.App.Wpf.ViewModels;
    using Plugin.Sdk.Models;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Screens;
    using Resto.Front.Api.StandIn;
    using Serilog;
    using Serilog.Core;
    using Serilog.Events;
    using TerminalService.Sdk.Interfaces;
    using Xunit;
    using LoyaltyData = Plugin.App.Models.LoyaltyData;

    public class GuestScreenTests : IViewService, IContextService, ILogEventSink, IDisposable
    {
        private readonly Host _host = new Host { ConfigsDirectory = NewDirectory() };
        private readonly Guid _appId = Guid.NewGuid();
        private readonly BlockingCollection<TerminalTask> _received = new BlockingCollection<TerminalTask>();
        private readonly List<LogEvent> _events = new List<LogEvent>();
        private readonly TerminalServiceClient _app;
        private readonly Order _order;
        private GuestScreenPlugin _plugin;
        private int _shown;

        public GuestScreenTests()
        {
            _app = new TerminalServiceClient(_appId, "app", Logger.None);
            _app.TasksReceived.Subscribe(_received.Add);
            var client = new Client { Name = "Анна", Surname = "Петрова", Phones = new[] { new Phone { Value = "1" }, new Phone { IsMain = true, Value = "2" } } };
            _host.Clients[client.Id] = client;
            _order = new Order
            {
                Items = new IOrderItem[]
                {
                    new OrderProductItem { Product = new Product { Name = "Пиво" }, Amount = 2, AssignedModifiers = new[] { new OrderProductItem { Product = new Product { Name = "Лимон" } }, new OrderProductItem { Deleted = true } } },
                    new OrderServiceItem { Service = new Product() },
                    new OrderCompoundItem { PrimaryComponent = new OrderCompoundItemComponent(), SecondaryComponent = new OrderCompoundItemComponent { Product = new Product { Name = "Грибы" } } },
                    new OrderProductItem { Deleted = true }
                },
                AppliedDiscounts = new[] { new DiscountItem { DiscountSum = 50 } },
                CustomerIds = new[] { client.Id }
            };
            _host.Orders[_order.Id] = _order;
            _host.Start();
        }

        public GuestScreenContext GuestScreenContext => new GuestScreenContext();

        public IObservable<GuestScreenContext> ContextChanged => Observable.Never<GuestScreenContext>();

        public GuestScreenViewModel ShowGuestScreen()
        {
            _shown++;
            return new GuestScreenViewModel(this, Dispatcher.CurrentDispatcher);
        }

        void ILogEventSink.Emit(LogEvent logEvent) => _events.Add(logEvent);

        private static string NewDirectory() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        private static GuestScreenRemoteConfigurationService Configuration(string directory) =>
            new GuestScreenRemoteConfigurationService(null, new GeneralTerminalInfo { ConfigsDirectory = directory }, new CachingService(), Logger.None);

        private void Start(bool appsEnabled = true)
        {
            File.WriteAllText(
                Path.Combine(_host.ConfigsDirectory, "guest_screen_config.json"),
                $"{{'PluginEnabled':true,'WebViewSettings':{{}},'UiConstants':{{'GreetingText':'Привет'}},'AppSettings':{{'Enabled':{(appsEnabled ? "true" : "false")},'Connections':[{{'TerminalId':'{_appId}','ComponentKey':'app'}}]}}}}");
            _plugin = new GuestScreenPlugin();
            _host.Show(new OrderEditScreen { Order = _order });
        }

        private GuestScreenContext Next()
        {
            Assert.True(_received.TryTake(out var task, 5000));
            Assert.Equal("gs_update_context", task.TaskType);
            return JsonConvert.DeserializeObject<GuestScreenContext>(task.Data);
        }

        private void AssertNothingSent() => Assert.False(_received.TryTake(out _, 1500));

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpeningAnOrderSendsItsContextToTheConnectedApps(bool appsEnabled)
        {
            Start(appsEnabled);
            if (appsEnabled)
            {
                Assert.Equal(3, Next().Order.OrderItems.Count);
            }
            else
            {
                AssertNothingSent();
            }
        }

        [Fact]
        public void ContextFollowsTheOpenOrderOnlyAndChangesOnlyWhenItDoes()
        {
            Start();
            var context = Next();
            var items = context.Order.OrderItems;
            Assert.Equal("Product Service Compound", string.Join(" ", items.Select(i => i.ItemType)));
            Assert.Equal(2, items[0].Primary.Quantity);
            Assert.Equal("Лимон", items[0].Modifiers.Single().Name);
            Assert.Equal("Грибы", items[2].Secondary.Name);
            Assert.Equal(50m, context.Order.DiscountAmount);
            Assert.Equal("2", context.Order.Client.PhoneNumber);
            Assert.Equal("Привет, Анна Петрова!", context.GreetingText);

            _host.Change(_order);
            AssertNothingSent();

            _host.Show(new MainScreen());
            context = Next();
            Assert.Null(context.Order);
            Assert.False(context.OrderOpened);
            Assert.Equal("Привет!", context.GreetingText);

            _host.Show(new OrderEditScreen { Order = new DeliveryOrder() });
            AssertNothingSent();
        }

        [Fact]
        public void LoyaltyDiscountIsShownUntilThePayScreen()
        {
            Start();
            Assert.Equal(50m, Next().Order.DiscountAmount);

            var loyalty = new LoyaltyData { OrderId = _order.Id, ExceptedDiscount = 30 };
            _app.CreateTaskAsync(_host.Id, new GeneralConstantsService().ComponentKey, "gs_update_loyalty", loyalty, false);
            Assert.Equal(80m, Next().Order.DiscountAmount);

            _host.Show(new OrderPayScreen { Order = _order });
            var context = Next();
            Assert.Equal("OrderPayScreen", context.CurrentIikoScreen);
            Assert.Equal(50m, context.Order.DiscountAmount);
        }

        [Fact]
        public void ConfigurationIsTheDefaultUntilSaved()
        {
            var directory = NewDirectory();
            var config = Configuration(directory).Get();
            Assert.True(config.PluginEnabled && config.AppSettings.Enabled && !config.WebViewSettings.Enabled);

            Configuration(directory).Save(null);
            Assert.Equal(400, Configuration(directory).Get().AppSettings.SessionExpirationTimeMinutes);

            config.UiConstants.GreetingText = "Привет";
            Configuration(directory).Save(config);
            Assert.Equal("Привет", Configuration(directory).Get().UiConstants.GreetingText);
        }

        [Fact]
        public void SecondScreenIsOpenedOnceAndClosedWhenTheWebViewIsOff()
        {
            var configuration = Configuration(NewDirectory());
            var config = configuration.Get();
            config.WebViewSettings.Enabled = true;
            configuration.Save(config);
            using (var worker = new SecondScreenDisplayWorker(configuration, this, Logger.None))
            {
                worker.Elapsed();
                worker.Elapsed();
                Assert.Equal(1, _shown);

                config.WebViewSettings.Enabled = false;
                configuration.Save(config);
                worker.Elapsed();
                Assert.True(Dispatcher.CurrentDispatcher.HasShutdownStarted);
            }
        }

        [Fact]
        public void ExecutorRunsOnlyTheLastOfThePiledUpCallsAndLogsFailures()
        {
            var executor = new SyncLastCallExecutor(new LoggerConfiguration().WriteTo.Sink(this).CreateLogger(), "test");
            var ran = new List<string>();
            var gate = new ManualResetEventSlim();
            var threads = new List<Thread> { new Thread(() => executor.Execute(() => gate.Wait(), "first")) };
            threads.AddRange(new[] { "second", "third" }.Select(label => new Thread(() => executor.Execute(() => ran.Add(label), label))));
            threads.ForEach(thread =>
            {
                thread.Start();
                Thread.Sleep(300);
            });
            gate.Set();
            threads.ForEach(thread => thread.Join());
            Assert.Equal(new[] { "third" }, ran);

            executor.Execute(() => throw new InvalidOperationException(), "failing");
            Assert.IsType<InvalidOperationException>(Assert.Single(_events, e => e.Level == LogEventLevel.Error).Exception);
        }

        public void Dispose() => _plugin?.Dispose();
    }
}
