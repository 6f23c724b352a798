/*
 * Registers a payment system with the platform under the discount key and name from Consts,
 * implementing the payment processor interface. Register builds one instance and hands it to
 * RegisterPaymentSystem. It returns the handle, or null after logging a failure. Every payment,
 * return and cancellation hook has an empty body, so platform calls cause no action. The two
 * boolean hooks return fixed values.
 */
using Plugin.Extension;
using Plugin.ObneDex.App.Processors;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

using Serilog;

using System;

namespace Plugin.ObneDex.App.Processors
{
    internal class ObneDexDiscountPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public string PaymentSystemKey => Consts.MtsPremiumDiscountSystemKey;
        public string PaymentSystemName => Consts.MtsPremiumDiscountSystemName;

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so a proxy held by the front
        /// application does not expire while the plugin runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns the registration handle, or null when registration throws, so callers must allow
        /// for null before disposing it.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable disposable = null;
            try
            {
                disposable = PluginContext.Operations.RegisterPaymentSystem(new ObneDexDiscountPaymentProcessor(), false);
                // This is logged only after RegisterPaymentSystem returns without throwing.
                Log.Information("{ProcessorName} was registered.", nameof(ObneDexDiscountPaymentProcessor));
            }
            catch (Resto.Front.Api.Exceptions.LicenseRestrictionException ex)
            {
                // A licence restriction is logged with the processor name and not rethrown.
                Log.Error(ex, "{ProcessorName} was not registered.", nameof(ObneDexDiscountPaymentProcessor));
            }
            catch (Exception ex)
            {
                // Any other failure is also swallowed after logging, which leaves disposable null.
                Log.Error(ex, ex.Message);
            }

            return disposable;
        }

        /// <summary>
        /// Nothing is collected before payment, and the context is left unchanged.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, Resto.Front.Api.Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
            // Returns false for every order and payment item, whereas the gift processor returns
            // true here.
            return false;
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, Resto.Front.Api.Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Returns true for any sum, order id and payment type, including a null order id.
            return true;
        }

        /// <summary>
        /// Neither Pay nor PaySilently touches the order, printer or context.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IOperationService operationService, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, Resto.Front.Api.Data.Organization.IPointOfSale pointOfSale, Resto.Front.Api.Data.Security.IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }
    }
}
