/*
 * Sets up an in-memory front host and an MTS Premium server for every test, and resets the
 * plugin's static cache, logger and module. Because those statics are process-wide, test
 * parallelization is turned off for the assembly. The constructor fills the host with three
 * discount types, three payment types, products and one order of 1000. It registers one active
 * subscriber and writes a config file pointing at the server. Unless startPlugin is false, it
 * registers the payment processors and handlers. Dispose releases them in reverse order, then
 * stops the server and deletes the configs folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Clients.MtsPremium.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using MtsPremium.Server;
using Plugin.Extension;
using Plugin.ObneDex.App.Extensions;
using Plugin.ObneDex.App.Handlers.IikoIntegration;
using Plugin.ObneDex.App.Processors;
using Resto.Front.Api;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.ObneDex.Tests
{
    /// <summary>
    /// The in-memory iikoFront host with the plugin's data, the MTS Premium server stand-in, the plugin's config in
    /// the host's configs folder, and the handlers created as Plugin.Run creates them (its WPF UI thread left out).
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        /// <summary>
        /// Token and LocationId match both the server location and the written config, so requests
        /// are accepted unless a test changes one of them.
        /// </summary>
        public const string Token = "token-1";
        public const string LocationId = "location-1";

        /// <summary>
        /// A stack, so Dispose releases subscriptions in the reverse order of registration.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public PluginHost(bool startPlugin = true)
        {
            // A new folder under the temp path for each host keeps config files from one test out
            // of another.
            ConfigsDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Host = new FrontHost(ConfigsDirectory);
            // Indices 1, 2 and 3 of Consts.NameDiscounts give the bill, gift and position discount
            // names, in the priority order the privilege tests expect.
            BillDiscount = new DiscountType { Name = Consts.NameDiscounts[1], Percent = 10 };
            GiftDiscount = new DiscountType { Name = Consts.NameDiscounts[2], Percent = 0 };
            PositionDiscount = new DiscountType { Name = Consts.NameDiscounts[3], Percent = 5 };
            Host.DiscountTypes.AddRange(new[] { BillDiscount, GiftDiscount, PositionDiscount });
            // Payment types are tied to the MTS system keys and to their discount type, so the
            // payment screen can replace each discount with the matching payment.
            DiscountPayment = new PaymentType { Name = "MTS discount", PaymentSystemKey = Consts.MtsPremiumDiscountSystemKey, DiscountType = BillDiscount };
            GiftPayment = new PaymentType { Name = "MTS gift", PaymentSystemKey = Consts.MtsPremiumGiftSystemKey, DiscountType = GiftDiscount };
            Host.PaymentTypes.AddRange(new[] { new PaymentType { Name = "Cash" }, DiscountPayment, GiftPayment });
            var giftCategory = new ProductCategory { Name = "Подарок" };
            var dishes = new ProductCategory { Name = "Блюда" };
            Host.ProductCategories.AddRange(new[] { dishes, giftCategory });
            GiftProduct = new Product { Name = "Десерт", Price = 150, Category = giftCategory };
            var soup = new Product { Name = "Суп", Price = 300, Category = dishes };
            var steak = new Product { Name = "Стейк", Price = 700, Category = dishes };
            Host.Products.AddRange(new[] { soup, steak, GiftProduct });
            Order = new Order { Number = 1 };
            Order.Items.Add(new OrderProductItem(soup, 1));
            Order.Items.Add(new OrderProductItem(steak, 1));
            Host.Orders.Add(Order);

            Server = new MtsPremiumServer();
            Server.Locations.Add(new Location { Id = LocationId, Token = Token, Address = "Москва, Тверская, 1" });
            Server.Subscribers.Add(Subscriber);

            // The config is written before ResetModule, so the plugin loads location-1 and the
            // server's address when it starts.
            File.WriteAllText(Path.Combine(ConfigsDirectory, "obmeno_config.xml"),
                new MtsConfig { AuthorizationToken = Token, LocationId = LocationId, ServiceUrl = Server.Address }.ToXml());

            // A new iikoFront process: a new static cache, logger and container
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            // Log output is routed through the IikoSink into the host's LogEntries, so tests can
            // assert on logging.
            Log.Logger = new LoggerConfiguration().WriteTo.IikoSink().CreateLogger();
            PluginContext.ResetModule();
            if (startPlugin)
            {
                // Register can return null when the licence is refused; pushing null is allowed
                // because Dispose uses ?.Dispose.
                _subscriptions.Push(ObneDexDiscountPaymentProcessor.Register());
                _subscriptions.Push(ObneDexGiftPaymentProcessor.Register());
                _subscriptions.Push(new AddButtonToMenuPlugins());
                _subscriptions.Push(new AddButtonToEditOrderScreen());
                _subscriptions.Push(new ScanQrCodeHandler());
                _subscriptions.Push(new MtsPremiumAddToOrderHandler());
            }
        }

        public string ConfigsDirectory { get; }
        public FrontHost Host { get; }
        public MtsPremiumServer Server { get; }
        public Order Order { get; }
        public DiscountType BillDiscount { get; }
        public DiscountType GiftDiscount { get; }
        public DiscountType PositionDiscount { get; }
        public PaymentType DiscountPayment { get; }
        public PaymentType GiftPayment { get; }
        public Product GiftProduct { get; }

        public Subscriber Subscriber { get; } = new Subscriber
        {
            UserId = Guid.NewGuid(), UserNumber = "79990001122", PremiumId = Guid.NewGuid(), IsActive = true
        };

        /// <summary>
        /// The premium link embeds the subscriber's UserId in a URL, which is how scans and card
        /// slides identify the subscriber.
        /// </summary>
        public string PremiumLink => $"https://premium.obmeno.ru/{Subscriber.UserId}";

        public void Dispose()
        {
            while (_subscriptions.Count > 0)
            {
                _subscriptions.Pop()?.Dispose();
            }
            Server.Dispose();
            // The deletion is recursive, so files written during the test are removed with the
            // folder.
            Directory.Delete(ConfigsDirectory, true);
        }
    }
}
