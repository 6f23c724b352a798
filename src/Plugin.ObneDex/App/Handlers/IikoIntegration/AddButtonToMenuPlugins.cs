/*
 * Adds two entries to the platform's plugins menu: one opens the plugin configuration and one
 * shows connection diagnostics. The constructor resolves the diagnostic service from the Ninject
 * kernel and starts it before either button exists. Both registrations are held in a
 * CompositeDisposable that Dispose releases. Each handler logs failures through the platform
 * logger and does not rethrow them, so an error in a window never reaches the menu callback.
 */
using Ninject;

using Plugin.ObneDex.App.Interfaces;

using Resto.Front.Api;
using Resto.Front.Api.UI;

using Serilog;

using System;
using System.Reactive.Disposables;

namespace Plugin.ObneDex.App.Handlers.IikoIntegration
{
    public class AddButtonToMenuPlugins : IDisposable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly IDiagnosticService _diagnosticService;

        public AddButtonToMenuPlugins()
        {
            _diagnosticService = PluginContext.Kernel.Get<IDiagnosticService>();

            _diagnosticService.Start();

            PluginContext
                .Operations
                .AddButtonToPluginsMenu("Конфигурация ObneDex", ShowConfigurationView)
                .DisposeWith(_disposables);

            PluginContext
                .Operations
                .AddButtonToPluginsMenu("Диагностика подключения ObneDex", ShowDiagnosticView)
                .DisposeWith(_disposables);
        }

        private void ShowDiagnosticView((IViewManager viewManager, IReceiptPrinter receiptPrinter) vm)
        {
            try
            {
                _diagnosticService.ShowInformation();
            }
            catch (Exception ex)
            {
                PluginContext.IikoLogger.Error("При вызове окна диагностики плагина произошел сбой", ex);
            }
        }

        private void ShowConfigurationView((IViewManager viewManager, IReceiptPrinter receiptPrinter) vm)
        {
            // The permission code is passed as it stands. A null result returns here without
            // showing the configuration window.
            var successCheckPermission = vm.viewManager.ShowCheckPermissionPopup("B_ADM", true);

            if (successCheckPermission == null)
            {
                return;
            }
            else
            {
                try
                {
                    PluginContext.Configuration.ShowCongiguration(vm.viewManager);
                }
                catch (Exception ex)
                {
                    PluginContext.IikoLogger.Error("При вызове окна настроек плагина произошел сбой", ex);
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        private protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose does nothing because of disposedValue. The finalizer passes
            // false, which skips _disposables.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _disposables?.Dispose();
                }

                disposedValue = true;
            }
        }

        ~AddButtonToMenuPlugins()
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
