/*
 * Turns preference data stored on an order into external payments when the cashier moves to the
 * payment screen, and queues orders that are split by cash registers. The constructor resolves the
 * notification service from the kernel and subscribes to both front notifications. It keeps both
 * subscriptions in one CompositeDisposable that Dispose releases. On the payment screen the
 * handler reads the order's external data under a fixed key. Depending on its Type, it either
 * swaps the first applied discount for a payment of the same amount, or pays for a gift product
 * with a gift payment type.
 */
using System;
using System.Linq;
using Ninject;
using Plugin.Extension;
using Plugin.ObneDex.App.Extensions;
using Plugin.ObneDex.App.Helpers;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Serilog;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Payments;
using Plugin.ObneDex.App.Extensions.Order;

namespace Plugin.ObneDex.App.Handlers.IikoIntegration
{
    public class MtsPremiumAddToOrderHandler : IDisposable
    {
        private bool disposedValue;
        private readonly IMtsPremiumNotificationService _notification;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Refers to Consts.NameDiscounts; the gift branch reads the entry with key 2, which throws
        /// KeyNotFoundException if that key is absent.
        /// </summary>
        private readonly Dictionary<int, string> _discounts = Consts.NameDiscounts;

        public MtsPremiumAddToOrderHandler()
        {
            _notification = PluginContext.Kernel.Get<IMtsPremiumNotificationService>();
            PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(AddededDiscount).DisposeWith(_disposables);
            PluginContext.Notifications.OrderSplittedByCashRegisters.Subscribe(OrderSplit).DisposeWith(_disposables);
        }

        private void OrderSplit((IOrder Order, Guid[] CashShiftIds, IUser User) ordersInfo)
        {
            // Only hands the split order's id and the cash shift ids it was split across to the
            // preference queue.
            PluginContext.MtsPremiumPreference.AddToQueue(ordersInfo.Order.Id, ordersInfo.CashShiftIds);
        }

        /// <summary>
        /// Обработчик события при добавлении скидки к заказу
        /// </summary>
        /// <param name="services">Заказ, рабочая станция, сервис операций, сервис управления представлениями и контекст операции</param>
        private void AddededDiscount((IOrder Order, IPointOfSale Pos, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext Context) services)
        {
            var result = services.OperationService.TryGetOrderExternalDataByKey(services.Order, "MtsPremiumPlugin");

            // Orders without stored preference data are left untouched.
            if (result == null)
            {
                return;
            }

            // Parsing the data and listing payment types happen before the try, so exceptions from
            // them are not caught by this handler.
            var externalData = result.FromJson<OrderExternalData<MtsPremiumDiscountInformation>>().Data;
            var payments = services.OperationService.GetPaymentTypes().ToList();

            try
            {
                // One edit session serves whichever branch runs; nothing is written until that
                // branch submits it.
                var session = services.OperationService.CreateEditSession();

                if (externalData.Type == PerfomanceType.Discount)
                {
                    try
                    {
                        IPaymentType paymentType = null;
                        // The return inside ForEach only ends the current iteration, so if several
                        // payment types match, the last one in the list is kept.
                        payments
                            .ForEach(payment =>
                            {
                                if (services.OperationService.GetPaymentSystemKey(payment).ToLower().Contains(Consts.MtsPremiumDiscountSystemKey.ToLower()))
                                {
                                    paymentType = payment;
                                    return;
                                }
                            });

                        if (paymentType != null)
                        {
                            // Only the first applied discount is converted. It is deleted and an
                            // external payment for its DiscountSum is added in one submit: for
                            // example, a discount worth 150 becomes a 150 payment of the matched
                            // type.
                            var appliedDiscount = services.Order.AppliedDiscounts.FirstOrDefault();

                            if (appliedDiscount != null)
                            {
                                session.DeleteDiscount(appliedDiscount.Discount, services.Order);
                                session.AddExternalPaymentItem(appliedDiscount.DiscountSum, false, null, null,
                                    paymentType, services.Order);
                                services.OperationService.SubmitChanges(
                                    PluginContext.Credentials, session);
                            }
                        }

                        // Returns whether or not a payment type or discount was found; only an
                        // exception falls through to the later checks and the failure notice.
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Ошибка при добавлении скидки на чек");
                    }
                }

                if (externalData.Type == PerfomanceType.Gift)
                {
                    // The category is picked by a case-insensitive partial match of its name
                    // against the discount name stored under key 2.
                    IProductCategory discountCategory =
                        services.OperationService.GetProductCategories()
                            .FirstOrDefault(q => q.Name.ToLower().Contains(_discounts[2].ToLower()));

                    IPaymentType paymentType = null;

                    var discountItem = services.Order.AppliedDiscounts.FirstOrDefault()?.Discount;
                    payments
                        .ForEach(payment =>
                        {
                            if (services.OperationService.GetPaymentSystemKey(payment).ToLower()
                                .Contains(Consts.MtsPremiumGiftSystemKey.ToLower()))
                            {
                                paymentType = payment;
                            }
                        });

                    if (paymentType != null)
                    {
                        // Reloads the order so the discount deletion and the item lookup see its
                        // latest state.
                        var order = services.Order.GetCurrentVersion();
                        session.DeleteDiscount(discountItem, order);

                        var orderItem = order.Items.OfType<IOrderProductItem>()
                            .FirstOrDefault(q =>
                                q.Product.Category != null && q.Product.Category.Id == discountCategory.Id);

                        if (orderItem != null)
                        {
                            // An order that already has a payment of the gift type gets no new
                            // one, so repeated runs do not add a second payment.
                            if (!order.Payments.Any(q => q.Type == paymentType))
                            {
                                // The gift is covered at the item's Price: for example, an item
                                // priced 300 gets a 300 external payment.
                                session.AddExternalPaymentItem(orderItem.Price, false, null, null, paymentType,
                                    order);
                            }
                        }
                    }

                    // Submitted even when no gift payment type was found. Unlike the discount
                    // branches, an exception here goes to the outer catch, and no notice is shown.
                    services.OperationService.SubmitChanges(
                        PluginContext.Credentials, session);
                    return;
                }

                // Same steps as the Discount branch: the first applied discount becomes an
                // external payment of the discount payment type.
                if (externalData.Type == PerfomanceType.DiscountPosition)
                {
                    try
                    {
                        IPaymentType paymentType = null;
                        payments
                            .ForEach(payment =>
                            {
                                if (services.OperationService.GetPaymentSystemKey(payment).ToLower().Contains(Consts.MtsPremiumDiscountSystemKey.ToLower()))
                                {
                                    paymentType = payment;
                                    return;
                                }
                            });

                        if (paymentType != null)
                        {
                            var appliedDiscount = services.Order.AppliedDiscounts.FirstOrDefault();

                            if (appliedDiscount != null)
                            {
                                session.DeleteDiscount(appliedDiscount.Discount, services.Order);
                                session.AddExternalPaymentItem(appliedDiscount.DiscountSum, false, null, null,
                                    paymentType, services.Order);
                                services.OperationService.SubmitChanges(
                                    PluginContext.Credentials, session);
                            }
                        }

                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Ошибка при добавлении скидки на чек");
                    }
                }

                // Reached when Type matches none of the three kinds, or when the Discount or
                // DiscountPosition branch threw.
                _notification.ShowPreferenceNotify(new ObneDexNotification()
                    {IsSuccess = false, Message = "Не удалось найти ни одной доступной акции"});
            }
            catch (Exception e)
            {
                Log.Error(e, "При добавлении преференций к заказу %'{0}', произошел сбой: {1}",
                    services.Order.Number, e.Message);
            }
        }

        /// <summary>
        /// disposedValue makes repeated calls harmless; the finalizer passes false, so
        /// subscriptions are released only on the Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _disposables?.Dispose();

                }

                disposedValue = true;
            }
        }

        ~MtsPremiumAddToOrderHandler()
        {
            // Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
            Dispose(false);
        }

        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
