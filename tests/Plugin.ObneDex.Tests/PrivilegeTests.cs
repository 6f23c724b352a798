/*
 * Tests for recognising a premium link and putting the subscriber's privilege on an order. A scan
 * or card slide of the link adds the first active discount: bill, then gift, then position. It
 * also stores MtsPremiumDiscountInformation under the key MtsPremiumPlugin. A plain barcode or an
 * inactive subscriber adds nothing. A manual lookup by guest number goes through the
 * IMtsPremiumHelper resolved from the plugin's kernel.
 */
using System.Linq;
using Ninject;
using Plugin.ObneDex.App.Extensions.Order;
using Plugin.ObneDex.App.Helpers;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;
using Resto.Front.Api;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class PrivilegeTests
    {
        [Fact]
        public void ScanAndCardSlideOfPremiumLinkPutBillDiscountOnOrder()
        {
            using (var plugin = new PluginHost())
            {
                // A second order with the same items lets one test cover both entry points, scan
                // and card slide, on separate orders.
                var second = new Order { Number = 2 };
                second.Items.AddRange(plugin.Order.Items);
                plugin.Host.Orders.Add(second);

                Assert.True(plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink));
                Assert.True(plugin.Host.SlideCard(second, plugin.PremiumLink));

                foreach (var order in new[] { plugin.Order, second })
                {
                    Assert.Equal(plugin.BillDiscount, order.Discounts.Single().DiscountType);
                    var information = order.GetExternalData<MtsPremiumDiscountInformation>("MtsPremiumPlugin");
                    Assert.Equal(PerfomanceType.Discount, information.Type);
                    Assert.Equal(plugin.Subscriber.PremiumId, information.PremiumStatus.Guid);
                    // ParentOrderId is the order's own id here, since neither order is split.
                    Assert.Equal(order.Id, information.ParentOrderId);
                }
            }
        }

        [Fact]
        public void PlainBarcodeAndInactiveSubscriberAddNothing()
        {
            using (var plugin = new PluginHost())
            {
                // A barcode that is not a premium link is not handled, so ScanBarcode returns
                // false.
                Assert.False(plugin.Host.ScanBarcode(plugin.Order, "4607001234567"));

                // The subscriber object is shared with the server, so deactivating it here changes
                // what the server returns on the next lookup.
                plugin.Subscriber.IsActive = false;
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);

                Assert.Empty(plugin.Order.Discounts);
                // An inactive subscriber leaves neither a discount nor external data on the order.
                Assert.Empty(plugin.Order.ExternalData);
            }
        }

        [Theory]
        [InlineData(true, true, "Скидка на чек", PerfomanceType.Discount)]
        [InlineData(false, true, "Подарок", PerfomanceType.Gift)]
        [InlineData(false, false, "Скидка на позицию", PerfomanceType.DiscountPosition)]
        public void FirstActiveOfThreeDiscountsGoesOnOrder(bool billActive, bool giftActive, string expected, PerfomanceType type)
        {
            using (var plugin = new PluginHost())
            {
                plugin.BillDiscount.IsActive = billActive;
                plugin.GiftDiscount.IsActive = giftActive;

                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);

                Assert.Equal(expected, plugin.Order.Discounts.Single().DiscountType.Name);
                Assert.Equal(type, plugin.Order.GetExternalData<MtsPremiumDiscountInformation>("MtsPremiumPlugin").Type);
                // Only the gift privilege adds the gift product to the order.
                Assert.Equal(type == PerfomanceType.Gift, plugin.Order.Items.Any(i => i.Product == plugin.GiftProduct));
            }
        }

        [Fact]
        public void ManualConfirmationByGuestNumberAddsPrivilege()
        {
            using (var plugin = new PluginHost())
            {
                var helper = PluginContext.Kernel.Get<IMtsPremiumHelper>();

                // A number with no subscriber on the server adds nothing, while the subscriber's
                // own number adds the bill discount.
                helper.AddPreference(new AddedDiscountInformation { Order = plugin.Order, UserNumber = "70000000000", OperationService = plugin.Host });
                Assert.Empty(plugin.Order.Discounts);

                helper.AddPreference(new AddedDiscountInformation { Order = plugin.Order, UserNumber = plugin.Subscriber.UserNumber, OperationService = plugin.Host });
                Assert.Equal(plugin.BillDiscount, plugin.Order.Discounts.Single().DiscountType);
            }
        }
    }
}
