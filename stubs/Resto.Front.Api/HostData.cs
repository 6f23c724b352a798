// Stand-in for the iikoFront host's data (not served by any registry): plain in-memory orders, discount and
// payment types, products and categories that the example and the tests fill; an edit session that records
// the plugin's changes and applies them on SubmitChanges.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    public class DiscountType : IDiscountType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>The percent of the order's full sum that the discount takes off.</summary>
        public decimal Percent { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        /// <summary>The payment system key that the back office gave the type; "" where none.</summary>
        public string PaymentSystemKey { get; set; } = string.Empty;
        public IDiscountType DiscountType { get; set; }
    }

    public class ProductCategory : IProductCategory
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public decimal Price { get; set; }
        public IProductCategory Category { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public OrderProductItem(Product product, decimal amount)
        {
            Product = product;
            Amount = amount;
        }

        public IProduct Product { get; }
        public decimal Amount { get; }
        public decimal Price => ((Product)Product).Price;
    }

    public class Guest : IOrderGuestItem
    {
    }

    public class User : IUser, ICredentials
    {
    }

    public class DiscountItem : IDiscountItem
    {
        public IDiscountType DiscountType { get; set; }
    }

    public class AppliedDiscountItem : IAppliedDiscountItem
    {
        public IDiscountItem Discount { get; set; }
        public decimal DiscountSum { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime? BillTime { get; set; }
        public decimal FullSum => Items.Sum(item => item.Price * item.Amount);
        public List<OrderProductItem> Items { get; } = new List<OrderProductItem>();
        public List<Guest> Guests { get; } = new List<Guest> { new Guest() };
        public List<PaymentItem> Payments { get; } = new List<PaymentItem>();
        public List<DiscountItem> Discounts { get; } = new List<DiscountItem>();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Each discount is just its type's Percent of FullSum rounded to two places, e.g. 10 of
        /// 1000 gives 100.00, unlike iikoFront, which works sums out from its own discount
        /// settings.
        /// </summary>
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts => Discounts
            .Select(discount => new AppliedDiscountItem
            {
                Discount = discount,
                DiscountSum = Math.Round(FullSum * ((DiscountType)discount.DiscountType).Percent / 100, 2)
            })
            .ToList();

        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IOrderGuestItem> IOrder.Guests => Guests;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<IDiscountItem> IOrder.Discounts => Discounts;
    }

    internal sealed class EditSession : IEditSession, ISubmittedEntities
    {
        private readonly List<(Order Order, Action<Order> Change)> _changes = new List<(Order, Action<Order>)>();

        public void AddDiscount(IDiscountType discountType, IOrder order) =>
            Record(order, o => o.Discounts.Add(new DiscountItem { DiscountType = discountType }));

        public void DeleteDiscount(IDiscountItem discountItem, IOrder order) =>
            Record(order, o => o.Discounts.Remove((DiscountItem)discountItem));

        /// <summary>
        /// isProcessed, additionalData and silentPaymentData are dropped here and the payment keeps
        /// only its type and sum, unlike iikoFront, which records these with the payment.
        /// </summary>
        public void AddExternalPaymentItem(decimal sum, bool isProcessed, object additionalData, object silentPaymentData, IPaymentType paymentType, IOrder order) =>
            Record(order, o => o.Payments.Add(new PaymentItem { Type = paymentType, Sum = sum }));

        /// <summary>
        /// The guest and the product size are ignored here and the item goes straight into the
        /// order's list, unlike iikoFront, which adds it for that guest and size.
        /// </summary>
        public void AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, object productSize) =>
            Record(order, o => o.Items.Add(new OrderProductItem((Product)product, amount)));

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
            Record(order, o => o.ExternalData[key] = value);

        private void Record(IOrder order, Action<Order> change) => _changes.Add(((Order)order, change));

        /// <summary>Applies the recorded changes and returns the orders that they changed.</summary>
        internal IEnumerable<Order> Apply()
        {
            foreach (var (order, change) in _changes)
            {
                change(order);
            }
            return _changes.Select(c => c.Order).Distinct().ToList();
        }
    }
}
