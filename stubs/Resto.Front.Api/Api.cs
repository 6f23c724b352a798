// Stand-in for Resto.Front.Api, the iikoFront plugin API (not served by any registry): the types that the
// plugin names, with the members that it calls. FrontHost.cs beside it is the plain in-memory host behind them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ILicensingService
    {
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession);
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> editAction);
        IEnumerable<IDiscountType> GetDiscountTypes();
        IEnumerable<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);
        IEnumerable<IProductCategory> GetProductCategories();
        IEnumerable<IProduct> GetAllProducts();
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsFromOtherPlugins);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry);
        void AddErrorMessage(string message, string title, TimeSpan? timeout);
        void AddWarningMessage(string message, string title, TimeSpan? timeout);
        void AddNotificationMessage(string message, string title, TimeSpan? timeout);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder Order, IPointOfSale Pos, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext Context)> NavigatingToPaymentScreen { get; }
        IObservable<(IOrder Order, Guid[] CashShiftIds, IUser User)> OrderSplittedByCashRegisters { get; }
        HandlerChain<(string BarcodeValue, IOrder Order, IOperationService OperationService, IViewManager ViewManager)> OrderEditBarcodeScanned { get; }
        HandlerChain<(CardInputDialogResult Card, IOrder Order, IOperationService OperationService, IViewManager ViewManager)> OrderEditCardSlided { get; }
    }

    /// <summary>Handlers that the host asks in turn until one of them returns true.</summary>
    public sealed class HandlerChain<T>
    {
        private readonly List<Func<T, bool>> _handlers = new List<Func<T, bool>>();

        public IDisposable Subscribe(Func<T, bool> handler)
        {
            lock (_handlers) _handlers.Add(handler);
            return new Unsubscriber(() => { lock (_handlers) _handlers.Remove(handler); });
        }

        internal bool Handle(T value, ILog log)
        {
            Func<T, bool>[] handlers;
            lock (_handlers) handlers = _handlers.ToArray();
            foreach (var handler in handlers)
            {
                try
                {
                    if (handler(value)) return true;
                }
                catch (Exception e)
                {
                    log.Error("Plugin handler failed", e);
                }
            }
            return false;
        }
    }

    internal sealed class Unsubscriber : IDisposable
    {
        private Action _dispose;

        public Unsubscriber(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
    }
}

namespace Resto.Front.Api.Editors
{
    public interface ISubmittedEntities
    {
    }

    public interface IEditSession
    {
        void AddDiscount(IDiscountType discountType, IOrder order);
        void DeleteDiscount(IDiscountItem discountItem, IOrder order);
        void AddExternalPaymentItem(decimal sum, bool isProcessed, object additionalData, object silentPaymentData, IPaymentType paymentType, IOrder order);
        void AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, object productSize);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        IUser ShowCheckPermissionPopup(string permissionCode, bool showOnlyIfNeeded);
        string ShowKeyboard(string caption, string initialText);
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public class CardInputDialogResult
    {
        public CardInputDialogResult(string track2)
        {
            Track2 = track2;
        }

        public string Track2 { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }

    public interface IUser
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        IProductCategory Category { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentDataContext
    {
    }

    public interface IPaymentType
    {
        IDiscountType DiscountType { get; }
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed,
        Deleted
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        decimal DiscountSum { get; }
    }

    public interface IOrderItem
    {
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
        decimal Price { get; }
    }

    public interface IOrderGuestItem
    {
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        DateTime? BillTime { get; }
        decimal FullSum { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
    }
}
