/*
 * Runs the plugin against an in-memory host and an in-process MTS Premium server, working one
 * order through as a cashier would. It first fills a FrontHost with discount types, payment types,
 * categories, products and one order. FrontHost is built before the plugin because its constructor
 * sets PluginContext's properties. It then starts the server with one location and one active
 * subscriber and writes the plugin's XML config into the host's configs folder. Next it scans a
 * link for the subscriber, opens the payment screen and closes the order. Finally it polls the
 * server's history and prints the order's discounts and payments with each history record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Clients.MtsPremium.Models;
using MtsPremium.Server;
using Plugin.ObneDex.App.Extensions;
using Resto.Front.Api;

namespace Plugin.ObneDex.Example
{
    /// <summary>
    /// Does iikoFront's part and no more: fills the in-memory host, starts the MTS Premium service stand-in,
    /// writes the plugin's config, loads the plugin as iikoFront does and works an order as a cashier would.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // CreateDirectory also returns an existing folder, so each run reuses the same configs
            // folder and overwrites the config file in it.
            var configs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obnedex-example")).FullName;
            var host = new FrontHost(configs);

            // The host's AppliedDiscounts reads Percent: 10 on this order's full sum of 1000 gives
            // 100.00.
            var billDiscount = new DiscountType { Name = "Скидка на чек", Percent = 10 };
            var giftDiscount = new DiscountType { Name = "Подарок" };
            host.DiscountTypes.AddRange(new[] { billDiscount, giftDiscount, new DiscountType { Name = "Скидка на позицию", Percent = 5 } });
            host.PaymentTypes.Add(new PaymentType { Name = "Наличные" });
            // Both MTS Premium payment types carry a payment system key and a discount type, which
            // the host hands out through GetPaymentSystemKey and IPaymentType.DiscountType; cash
            // keeps the empty key.
            host.PaymentTypes.Add(new PaymentType { Name = "MTS Premium скидка", PaymentSystemKey = "mts_premium_discount", DiscountType = billDiscount });
            host.PaymentTypes.Add(new PaymentType { Name = "MTS Premium подарок", PaymentSystemKey = "mts_premium_gift", DiscountType = giftDiscount });
            var gifts = new ProductCategory { Name = "Подарок" };
            var dishes = new ProductCategory { Name = "Блюда" };
            host.ProductCategories.AddRange(new[] { dishes, gifts });
            var soup = new Product { Name = "Суп", Price = 300, Category = dishes };
            var steak = new Product { Name = "Стейк", Price = 700, Category = dishes };
            host.Products.AddRange(new[] { soup, steak, new Product { Name = "Десерт", Price = 150, Category = gifts } });
            // FullSum is price times amount over the items: 300 × 1 + 700 × 1 = 1000.
            var order = new Order { Number = 1 };
            order.Items.Add(new OrderProductItem(soup, 1));
            order.Items.Add(new OrderProductItem(steak, 1));
            host.Orders.Add(order);

            using (var server = new MtsPremiumServer())
            {
                var subscriber = new Subscriber { UserId = Guid.NewGuid(), UserNumber = "79990001122", PremiumId = Guid.NewGuid(), IsActive = true };
                // The location's id and token are the ones the config below carries, and the
                // scanned link later carries the subscriber's UserId.
                server.Locations.Add(new Location { Id = "location-1", Token = "example-token", Address = "Москва, Тверская, 1" });
                server.Subscribers.Add(subscriber);
                // The config is written before the plugin is created and names this server's
                // address as ServiceUrl.
                File.WriteAllText(Path.Combine(configs, "obmeno_config.xml"),
                    new MtsConfig { AuthorizationToken = "example-token", LocationId = "location-1", ServiceUrl = server.Address }.ToXml());

                Console.WriteLine($"Host: configs in {configs}; order #{order.Number} of {order.FullSum}; MTS Premium service at {server.Address}");

                ObneDexPlugin plugin;
                try
                {
                    plugin = new ObneDexPlugin();
                }
                catch (Exception e)
                {
                    // If the constructor throws, the run ends here with exit code 1 and no order
                    // actions take place.
                    Console.WriteLine($"Host: the plugin failed to load: {e.GetType().Name}: {e.Message}");
                    return 1;
                }

                // This block sits inside the server's using block, so the plugin is disposed
                // before the server.
                using (plugin)
                {
                    var link = $"https://premium.obmeno.ru/{subscriber.UserId}";
                    // ScanBarcode is true only if some subscribed handler returned true; false
                    // means no handler claimed the link.
                    Console.WriteLine($"Host: scanned {link}, handled by the plugin: {host.ScanBarcode(order, link)}");
                    host.GoToPaymentScreen(order);
                    host.CloseOrder(order);

                    // The wait ends at the first history record or after 50 × 100 ms = 5 seconds,
                    // whichever comes first; the output below is printed either way.
                    for (var i = 0; i < 50 && server.History.Count == 0; i++)
                    {
                        Thread.Sleep(100);
                    }

                    Console.WriteLine($"Order #{order.Number}: {order.Status}, discounts: [{string.Join(", ", order.Discounts.Select(d => d.DiscountType.Name))}], " +
                                      $"payments: [{string.Join(", ", order.Payments.Select(p => $"{((PaymentType)p.Type).Name} {p.Sum}"))}]");
                    foreach (var item in server.History)
                    {
                        Console.WriteLine($"MTS Premium history: premium {item.PremiumId}, order {item.OrderId}, bill time {item.BillTime}, " +
                                          string.Join(", ", item.Preferences.Select(p => $"{p.Type} {p.Percent} {p.Size}")));
                    }
                }
            }

            return 0;
        }
    }
}
