/*
 * Reacts to barcodes scanned and cards swiped while an order is being edited. Input that passes
 * BonusLinkValidator is treated as carrying a user id, which is handed with the order and
 * operation service to the helper's AddPreference. Both subscriptions live in one
 * CompositeDisposable released by Dispose.
 */
using System;
using Ninject;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Models;
using Plugin.ObneDex.App.Validators;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using System.Reactive.Disposables;

namespace Plugin.ObneDex.App.Handlers.IikoIntegration
{
    public class ScanQrCodeHandler : IDisposable
    {
        private bool disposedValue;
        private readonly IMtsPremiumHelper _mtsPremiumHelper;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly BonusLinkValidator validations = new BonusLinkValidator();

        public ScanQrCodeHandler()
        {
            _mtsPremiumHelper = PluginContext.Kernel.Get<IMtsPremiumHelper>();
            PluginContext.Notifications.OrderEditBarcodeScanned.Subscribe(ScanMethod).DisposeWith(_disposables);
            PluginContext.Notifications.OrderEditCardSlided.Subscribe(SliderMethod).DisposeWith(_disposables);
        }

        /// <summary>
        /// Validates the card's Track2 text the same way a scanned barcode is validated. It returns
        /// true only when the value passed validation and a preference was requested.
        /// </summary>
        private bool SliderMethod((CardInputDialogResult Card, IOrder Order, IOperationService OperationService, IViewManager ViewManager) arg)
        {
            if (validations.Validate(arg.Card.Track2).IsValid)
            {
                AcceptDiscount(arg.Card.Track2, arg.Order, arg.OperationService);
                return true;
            }
            return false;
        }

        private bool ScanMethod((string BarcodeValue, IOrder Order, IOperationService OperationService, IViewManager ViewManager) arg)
        {
            if (validations.Validate(arg.BarcodeValue).IsValid)
            {
                AcceptDiscount(arg.BarcodeValue, arg.Order, arg.OperationService);
                return true;
            }
            return false;
        }

        private void AcceptDiscount(string scan, IOrder order, IOperationService operationService)
        {
            // Takes the first substring shaped like a lower-case GUID. For example,
            // ab12cd34-0000-1111-2222-333344445555 matches, while upper-case hex does not and
            // leaves an empty value.
            var guid = System.Text.RegularExpressions.Regex.Match(scan, "([a-z0-9]{8}-([a-z0-9]{4}-){3}[a-z0-9]{12})").Value;
            // The parse result is not checked: when no GUID was found or parsing fails, UserId is
            // Guid.Empty and AddPreference is still called.
            Guid.TryParse(guid, out var parse);

            _mtsPremiumHelper.AddPreference(new AddedDiscountInformation
            {
                Order = order,
                UserId = parse,
                OperationService = operationService
            });
        }

        /// <summary>
        /// Guarded by disposedValue; only the Dispose path releases the event subscriptions.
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

        ~ScanQrCodeHandler()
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
