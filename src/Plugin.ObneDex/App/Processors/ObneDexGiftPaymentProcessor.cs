/*
 * Registers a second payment system with the platform, keyed by the gift key and name from Consts,
 * alongside the discount processor. Register builds one instance, logs success and returns the
 * handle. On failure it logs the error and returns null. All payment, return and cancellation
 * hooks have empty bodies, and both boolean hooks return true for every call.
 */
using Plugin.Extension;
using Plugin.ObneDex.App.Models;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

using Serilog;

using System;

namespace Plugin.ObneDex.App.Processors
{
    internal class ObneDexGiftPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Callers get null on any exception, so the result needs a check before it is disposed.
        /// </summary>
        public static IDisposable Register()
        {
            try
            {
                var result = PluginContext.Operations.RegisterPaymentSystem(new ObneDexGiftPaymentProcessor(), false);

                // This is logged before returning, so it appears only when RegisterPaymentSystem
                // did not throw.
                Log.Information("{ProcessorName} was registered.", nameof(ObneDexGiftPaymentProcessor));
                return result;
            }
            catch (LicenseRestrictionException ex)
            {
                // A licence restriction skips this processor without stopping the plugin, and the
                // error is logged with the processor name.
                Log.Error(ex, "{ProcessorName} was not registered.", nameof(ObneDexGiftPaymentProcessor));
            }
            catch (Exception ex)
            {
                // Other exceptions are logged with their own message and also produce null.
                Log.Error(ex, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The key and name come from Consts and set this system apart from the discount system
        /// registered by the sibling processor.
        /// </summary>
        public string PaymentSystemKey => Consts.MtsPremiumGiftSystemKey;
        public string PaymentSystemName => Consts.MtsPremiumGiftSystemName;

        public void CollectData(Guid orderId, Guid paymentTypeId, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// No payment work happens here; the order, operation service and printer are left as they
        /// are.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier,
                        IOperationService operationService, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer,
                                           Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
                                  IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, Resto.Front.Api.Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, Resto.Front.Api.Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returns true for every order and item, the opposite of the discount processor's
            // fixed false.
            return true;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer,
                                IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Silent cancellation returns at once, like the other cancel and return hooks.
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer,
                                                   IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Returns true whatever the sum, order id or payment type.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return true;
        }
    }
}
