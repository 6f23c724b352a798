// Stand-in for the iikoFront host program (not served by any registry): a plain in-memory host that the
// example and the tests fill with their own data and drive, as a cashier would, through its host actions.
// The licence check of RegisterPaymentSystem stays in force: this host always refuses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService, INotificationService, IPluginIntegrationService, IServiceProvider, ILog, IViewManager
    {
        private readonly string _configsDirectory;
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> _navigatingToPaymentScreen =
            new Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)>();
        private readonly Subject<(IOrder, Guid[], IUser)> _orderSplitted = new Subject<(IOrder, Guid[], IUser)>();
        private readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> _pluginsMenuButtons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        private readonly Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>> _orderScreenButtons = new Dictionary<string, Action<(IOrder, IOperationService, IViewManager)>>();

        /// <summary>Starts the host: the plugin's Resto.Front.Api.PluginContext points at it from now on.</summary>
        /// <param name="configsDirectory">The folder that GetConfigsDirectoryPath returns.</param>
        public FrontHost(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Services = this;
            PluginContext.Integration = this;
        }

        public List<Order> Orders { get; } = new List<Order>();
        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<ProductCategory> ProductCategories { get; } = new List<ProductCategory>();
        public List<Product> Products { get; } = new List<Product>();
        public User CurrentUser { get; set; } = new User();
        /// <summary>The order open on the screen; null when none is.</summary>
        public Order CurrentOrder { get; set; }
        public List<(string Level, string Message, Exception Exception)> LogEntries { get; } = new List<(string, string, Exception)>();
        public List<string> ScreenMessages { get; } = new List<string>();

        #region Host actions

        public bool ScanBarcode(Order order, string barcode) =>
            OrderEditBarcodeScanned.Handle((barcode, order, this, this), this);

        public bool SlideCard(Order order, string track2) =>
            OrderEditCardSlided.Handle((new CardInputDialogResult(track2), order, this, this), this);

        /// <summary>
        /// The point of sale and the operation context are passed as null here, whereas iikoFront
        /// supplies both to subscribers.
        /// </summary>
        public void GoToPaymentScreen(Order order) => _navigatingToPaymentScreen.OnNext((order, null, this, this, null));

        public void CloseOrder(Order order)
        {
            order.Status = OrderStatus.Closed;
            order.BillTime = DateTime.Now;
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        public void DeleteOrder(Order order)
        {
            order.Status = OrderStatus.Deleted;
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
        }

        /// <summary>Splits the order by cash registers: each item goes into a child order of its own.</summary>
        public Order[] SplitByCashRegisters(Order order)
        {
            var children = order.Items.Select(item =>
            {
                var child = new Order { Number = Orders.Max(o => o.Number) + 1 };
                child.Items.Add(item);
                foreach (var data in order.ExternalData)
                {
                    child.ExternalData.Add(data.Key, data.Value);
                }
                Orders.Add(child);
                return child;
            }).ToArray();
            _orderSplitted.OnNext((order, children.Select(c => c.Id).ToArray(), CurrentUser));
            return children;
        }

        public void PressPluginsMenuButton(string caption) => _pluginsMenuButtons[caption]((this, null));

        public void PressOrderScreenButton(string caption, Order order) => _orderScreenButtons[caption]((order, this, this));

        #endregion

        #region IOperationService

        /// <summary>
        /// Any PIN, wrong or empty, gives CurrentUser here, unlike iikoFront, which looks the PIN
        /// up among its users.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) => CurrentUser;

        public IEditSession CreateEditSession() => new EditSession();

        public ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var session = (EditSession)editSession;
            foreach (var order in session.Apply())
            {
                _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));
            }
            return session;
        }

        public IOrder GetOrderById(Guid orderId) => Orders.First(o => o.Id == orderId);

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(o => o.Id == orderId);

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;

        public void TryEditCurrentOrder(Action<(IOrder Order, IOperationService OperationService, IViewManager ViewManager)> editAction)
        {
            if (CurrentOrder == null)
            {
                throw new NotSupportedException("No order is open on the screen");
            }
            editAction((CurrentOrder, this, this));
        }

        public IEnumerable<IDiscountType> GetDiscountTypes() => DiscountTypes;

        public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;

        public IEnumerable<IProductCategory> GetProductCategories() => ProductCategories;

        public IEnumerable<IProduct> GetAllProducts() => Products;

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsFromOtherPlugins) =>
            throw new LicenseRestrictionException($"The licence does not allow the payment system {paymentProcessor.PaymentSystemKey}");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> callback)
        {
            _pluginsMenuButtons.Add(caption, callback);
            return new Unsubscriber(() => _pluginsMenuButtons.Remove(caption));
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry)
        {
            _orderScreenButtons.Add(caption, callback);
            return new Unsubscriber(() => _orderScreenButtons.Remove(caption));
        }

        /// <summary>
        /// The timeout is ignored for all three kinds: the message goes to the console and to
        /// ScreenMessages, unlike iikoFront, which shows it on the screen for that time.
        /// </summary>
        public void AddErrorMessage(string message, string title, TimeSpan? timeout) => ShowMessage("Error", message, title);

        public void AddWarningMessage(string message, string title, TimeSpan? timeout) => ShowMessage("Warning", message, title);

        public void AddNotificationMessage(string message, string title, TimeSpan? timeout) => ShowMessage("Notification", message, title);

        private void ShowMessage(string kind, string message, string title)
        {
            Console.WriteLine($"[screen {kind}] {title}: {message}");
            lock (ScreenMessages) ScreenMessages.Add($"{title}: {message}");
        }

        #endregion

        #region INotificationService

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;

        public IObservable<(IOrder Order, IPointOfSale Pos, IOperationService OperationService, IViewManager ViewManager, INavigatingToPaymentScreenOperationContext Context)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public IObservable<(IOrder Order, Guid[] CashShiftIds, IUser User)> OrderSplittedByCashRegisters => _orderSplitted;

        public HandlerChain<(string BarcodeValue, IOrder Order, IOperationService OperationService, IViewManager ViewManager)> OrderEditBarcodeScanned { get; } =
            new HandlerChain<(string, IOrder, IOperationService, IViewManager)>();

        public HandlerChain<(CardInputDialogResult Card, IOrder Order, IOperationService OperationService, IViewManager ViewManager)> OrderEditCardSlided { get; } =
            new HandlerChain<(CardInputDialogResult, IOrder, IOperationService, IViewManager)>();

        #endregion

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        #region ILog and IViewManager

        public void Info(string message) => Write("INFO", message, null);

        public void Warn(string message) => Write("WARN", message, null);

        public void Error(string message) => Write("ERROR", message, null);

        public void Error(string message, Exception exception) => Write("ERROR", message, exception);

        private void Write(string level, string message, Exception exception)
        {
            Console.WriteLine($"[iikoFront log] {level} {message}{(exception == null ? "" : ": " + exception.Message)}");
            lock (LogEntries) LogEntries.Add((level, message, exception));
        }

        /// <summary>
        /// Neither a popup nor a permission check happens here; CurrentUser comes back for any
        /// permission code, unlike iikoFront, which asks for a user with that permission when
        /// needed.
        /// </summary>
        public IUser ShowCheckPermissionPopup(string permissionCode, bool showOnlyIfNeeded) => CurrentUser;

        /// <summary>The on-screen keyboard: reads a line from the console.</summary>
        public string ShowKeyboard(string caption, string initialText)
        {
            Console.Write($"{caption} [{initialText}]: ");
            return Console.ReadLine();
        }

        #endregion
    }
}
