using Resto.Front.Api;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using IoC = Plugin.ObneDex.PluginContext;
using Plugin.ObneDex.App.Wpf.View;
using Plugin.ObneDex.App.Handlers.IikoIntegration;
using Plugin.ObneDex.App.Processors;
using Plugin.ObneDex.App.Interfaces;
using Ninject;
using Plugin.ObneDex.App.DependencyInjection.Modules;
using Awesome.Iiko.ViewSession;
using Clients.MtsPremium.Interfaces;
using Plugin.ObneDex.App;
using Resto.Front.Api.Data.Security;
using System.Windows.Threading;

namespace Plugin.ObneDex
{
    public static class Plugin
    {
        /// <summary>
        /// Run launches the plugin. It is called when iikoFront has
        /// been fully loaded but before showing the login window or
        /// main window. Any UI should be delayed until the
        /// PluginContext.Notifications.OrderProcessingFinished event
        /// fires.
        /// </summary>
        /// <remarks>
        /// Use subscriptions stack to add disposable objects that
        /// must be disposed before application shutdown.
        /// </remarks>
        public static void Run(Stack<IDisposable> subscriptions)
        {
            Log.Information("Starting...");
            InitializeUiDispatcher();

            //Нужно для плагина на процессинг оплат
            subscriptions.Push(ObneDexDiscountPaymentProcessor.Register());
            subscriptions.Push(ObneDexGiftPaymentProcessor.Register());

            //Основной функционал плагина
            subscriptions.Push(new AddButtonToMenuPlugins());
            subscriptions.Push(new AddButtonToEditOrderScreen());
            subscriptions.Push(new ScanQrCodeHandler());
            subscriptions.Push(new MtsPremiumAddToOrderHandler());
        }

        /// <summary>
        /// Plugin views need a WPF dispatcher. If the host has no Application, one is started on
        /// its own STA thread and kept running.
        /// </summary>
        private static void InitializeUiDispatcher()
        {
            if (Application.Current != null)
            {
                return;
            }

            using (var uiThreadStartedSignal = new ManualResetEvent(initialState: false))
            {
                var uiThread = new Thread(() =>
                {
                    var app = new Application()
                    {
                        ShutdownMode = ShutdownMode.OnExplicitShutdown
                    };

                    StartupEventHandler onStartup = null;
                    // Fires only once. The handler removes itself, and Set lets Run continue.
                    onStartup = (sender, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= onStartup;
                    };
                    app.Startup += onStartup;

                    app.Run();
                });

                // WPF needs an STA thread, and the apartment can only be set before Start.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();

                // Blocks until Startup fires, so Application.Current exists when Run goes on. The
                // event is disposed only after it has been signalled.
                uiThreadStartedSignal.WaitOne();
            }
        }


		/// <summary>
		/// Stop stops any background tasks. It's called when the plugin
		/// is about to unload.
		/// </summary>
		public static void Stop()
        {
            Log.Information("Stoping...");
        }
    }
}
