/*
 * Adds a button to the order edit screen that opens a modal manual-confirmation window for the
 * current order. The constructor registers the button and keeps the returned registration in a
 * CompositeDisposable, so disposing this object releases it. The click handler moves to the WPF UI
 * thread before it builds the window.
 */
using Plugin.ObneDex.App.Wpf.View;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

using Serilog;

using System;
using System.Reactive.Disposables;
using System.Windows;

namespace Plugin.ObneDex.App.Handlers.IikoIntegration
{
    public class AddButtonToEditOrderScreen : IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public AddButtonToEditOrderScreen()
        {
            // DisposeWith ties the registration's lifetime to _disposables. The callback receives
            // the order, operation service and view manager as one tuple.
            PluginContext.Operations.AddButtonToOrderEditScreen("ObneDex", ShowMaunalConfirmPrivilege, "M9.99942 0C7.91228 0 5.43771 2.00667 3.39657 5.38027C1.26914 8.87417 0 13.1995 0 16.9557C0 22.4546 3.08571 28 10 28C16.906 28 20 22.4546 20 16.9557C20 13.1995 18.7314 8.87417 16.6143 5.38027C14.554 2.00667 12.0797 0 9.99942 0Z")
            .DisposeWith(_disposables);
        }

        private void ShowMaunalConfirmPrivilege((IOrder order, IOperationService operationService, IViewManager viewManager) obj)
        {
            // Invoke is synchronous and ShowDialog is modal, so the button callback returns only
            // after the window closes. WPF windows must also be created on the dispatcher's
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ManualConfirmationPrivilegeView manualConfirmationPrivilegeView = new ManualConfirmationPrivilegeView(obj.order, obj.operationService);
                manualConfirmationPrivilegeView.ShowDialog();
            });
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose do nothing. The finalizer passes false and
            // leaves _disposables untouched.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _disposables?.Dispose();
                }

                disposedValue = true;
            }
        }

        ~AddButtonToEditOrderScreen()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
