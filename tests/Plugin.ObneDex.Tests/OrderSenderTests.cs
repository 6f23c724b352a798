/*
 * Tests for sending closed orders with a premium privilege to the server history. An order is
 * queued when the privilege is applied and removed from the queue once the server accepts it. A
 * refused send leaves the order queued for the next close. Split orders are sent by a background
 * sender started with PluginContext.Initialize, as one entry for the last child closed, with the
 * children's payments summed.
 */
using System;
using System.Linq;
using System.Threading;
using Plugin.ObneDex.App.Extensions;
using Resto.Front.Api;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class OrderSenderTests
    {
        /// <summary>
        /// The order totals 1000 (soup 300 plus steak 700). With the bill discount at 12.345
        /// percent the size is 123.45, and the percent is sent as a fraction kept to two places
        /// (0.12). With the gift, the size is the gift product price of 150 and the percent is 1.
        /// </summary>
        [Theory]
        [InlineData(true, 12.345, "discount", 0.12, 123.45)]
        [InlineData(false, 0, "gift", 1, 150)]
        public void ClosedOrderIsSentToHistoryAndDequeued(bool billActive, decimal percent, string type, decimal sentPercent, decimal size)
        {
            using (var plugin = new PluginHost())
            {
                plugin.BillDiscount.IsActive = billActive;
                plugin.BillDiscount.Percent = percent;
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);
                plugin.Host.GoToPaymentScreen(plugin.Order);

                plugin.Host.CloseOrder(plugin.Order);
                // BillTime is read after the first close. The second close must neither add a
                // history entry nor change the sent bill time, which shows the order was dequeued.
                var billTime = plugin.Order.BillTime;
                plugin.Host.CloseOrder(plugin.Order);

                var item = plugin.Server.History.Single();
                Assert.Equal(plugin.Subscriber.PremiumId, item.PremiumId);
                Assert.Equal(PluginHost.LocationId, item.LocationId);
                Assert.Equal(plugin.Order.Id, item.OrderId);
                Assert.Equal(billTime, item.BillTime);
                var preference = item.Preferences.Single();
                Assert.Equal(type, preference.Type);
                Assert.Equal(sentPercent, preference.Percent);
                Assert.Equal(size, preference.Size);
            }
        }

        [Fact]
        public void RefusedHistoryLeavesOrderQueued()
        {
            using (var plugin = new PluginHost())
            {
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);
                plugin.Host.GoToPaymentScreen(plugin.Order);
                var location = plugin.Server.Locations.Single();
                // Changing the server-side token makes the server refuse the history request while
                // the plugin still sends token-1.
                location.Token = "another-token";

                plugin.Host.CloseOrder(plugin.Order);
                Assert.Empty(plugin.Server.History);

                location.Token = PluginHost.Token;
                // Once the token matches again, closing the same order sends it, so the refused
                // order was still queued.
                plugin.Host.CloseOrder(plugin.Order);
                Assert.Single(plugin.Server.History);
            }
        }

        [Fact]
        public void SplitOrderIsSentOnceAllChildrenAreClosed()
        {
            using (var plugin = new PluginHost())
            {
                // An extra soup line gives the order three items for SplitByCashRegisters. The
                // third child is deleted below instead of being paid.
                plugin.Order.Items.Add(new OrderProductItem(plugin.Host.Products[0], 1));
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);
                var children = plugin.Host.SplitByCashRegisters(plugin.Order);
                var session = plugin.Host.CreateEditSession();
                // The external payments of 30 and 70 on the discount payment type add up to the
                // expected size of 100. The percent 0.1 comes from the bill discount's 10.
                session.AddExternalPaymentItem(30, false, null, null, plugin.DiscountPayment, children[0]);
                session.AddExternalPaymentItem(70, false, null, null, plugin.DiscountPayment, children[1]);
                plugin.Host.SubmitChanges(plugin.Host.CurrentUser, session);

                plugin.Host.CloseOrder(children[0]);
                // The pause gives the two children distinct close times, so the entry can be
                // checked against the last closed child, children[1].
                Thread.Sleep(20);
                plugin.Host.CloseOrder(children[1]);
                plugin.Host.DeleteOrder(children[2]);
                // Initialize starts the background sender. Polling waits up to 50 times 100 ms for
                // the first entry, then Stop halts the sender before the assertions.
                PluginContext.Initialize();

                for (var i = 0; i < 50 && plugin.Server.History.Count == 0; i++)
                {
                    Thread.Sleep(100);
                }
                PluginContext.MtsPremiumPreference.Stop();

                var item = plugin.Server.History.Single();
                Assert.Equal(plugin.Subscriber.PremiumId, item.PremiumId);
                Assert.Equal(children[1].Id, item.OrderId);
                Assert.Equal(children[1].BillTime, item.BillTime);
                var preference = item.Preferences.Single();
                Assert.Equal(0.1m, preference.Percent);
                Assert.Equal(100, preference.Size);
            }
        }

        [Fact]
        public void EachOfSeveralSplitOrdersIsSentOnce()
        {
            using (var plugin = new PluginHost())
            {
                // Four orders, numbered 2 to 5, are each split, paid 10 per child and closed child
                // by child. The id of each order's last child is collected as the id expected in
                // the history.
                var lastChildren = Enumerable.Range(0, 4).Select(n =>
                {
                    var order = new Order { Number = 2 + n };
                    order.Items.AddRange(plugin.Order.Items);
                    plugin.Host.Orders.Add(order);
                    plugin.Host.ScanBarcode(order, plugin.PremiumLink);
                    var children = plugin.Host.SplitByCashRegisters(order);
                    var session = plugin.Host.CreateEditSession();
                    foreach (var child in children)
                    {
                        session.AddExternalPaymentItem(10, false, null, null, plugin.DiscountPayment, child);
                    }
                    plugin.Host.SubmitChanges(plugin.Host.CurrentUser, session);
                    foreach (var child in children)
                    {
                        plugin.Host.CloseOrder(child);
                        Thread.Sleep(20);
                    }
                    return children.Last().Id;
                }).ToList();
                PluginContext.Initialize();

                for (var i = 0; i < 50 && plugin.Server.History.Count < lastChildren.Count; i++)
                {
                    Thread.Sleep(100);
                }
                PluginContext.MtsPremiumPreference.Stop();

                // Sorting both sides compares the sets of ids, so each split order must appear
                // exactly once, whatever order the sender used.
                Assert.Equal(lastChildren.OrderBy(id => id), plugin.Server.History.Select(h => h.OrderId).OrderBy(id => id));
            }
        }
    }
}
