/*
 * Tests for the two MTS payment processors: registration when the licence is refused, and
 * replacing the applied discount with an external payment on the payment screen. The payment type
 * and sum depend on which discount types are active.
 */
using System.Linq;
using Plugin.ObneDex.App.Processors;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class PaymentTests
    {
        [Fact]
        public void PaymentSystemsMeetLicenceRefusal()
        {
            using (var plugin = new PluginHost(startPlugin: false))
            {
                // Without a licence, Register returns null instead of a subscription and logs one
                // ERROR naming the processor.
                Assert.Null(ObneDexDiscountPaymentProcessor.Register());
                Assert.Null(ObneDexGiftPaymentProcessor.Register());

                var refusals = plugin.Host.LogEntries.Where(e => e.Level == "ERROR" && e.Message.Contains("was not registered")).ToList();
                Assert.Equal(2, refusals.Count);
                Assert.Contains(refusals, e => e.Message.Contains(nameof(ObneDexDiscountPaymentProcessor)));
                Assert.Contains(refusals, e => e.Message.Contains(nameof(ObneDexGiftPaymentProcessor)));
            }
        }

        /// <summary>
        /// Totals are traced on the 1000 order: the bill discount at 10 percent gives 100 on the
        /// discount payment; the gift gives the gift product price of 150 on the gift payment; and
        /// with both inactive, the position discount at 5 percent gives 50 on the discount payment.
        /// </summary>
        [Theory]
        [InlineData(true, true, false, 100)]
        [InlineData(false, true, true, 150)]
        [InlineData(false, false, false, 50)]
        public void PaymentScreenReplacesDiscountByPayment(bool billActive, bool giftActive, bool gift, decimal sum)
        {
            using (var plugin = new PluginHost())
            {
                plugin.BillDiscount.IsActive = billActive;
                plugin.GiftDiscount.IsActive = giftActive;
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);

                plugin.Host.GoToPaymentScreen(plugin.Order);

                // After the payment screen, no discount remains, and exactly one payment of the
                // matching type carries its value.
                Assert.Empty(plugin.Order.Discounts);
                var payment = plugin.Order.Payments.Single();
                Assert.Same(gift ? plugin.GiftPayment : plugin.DiscountPayment, payment.Type);
                Assert.Equal(sum, payment.Sum);
            }
        }
    }
}
