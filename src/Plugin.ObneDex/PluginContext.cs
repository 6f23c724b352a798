/*
 * Static service locator over one Ninject kernel, which is created with PluginContextModule the
 * first time the class is touched. Each property calls Kernel.Get on every read, so whether
 * callers share an instance depends on that module's bindings. SetModule and ResetModule change
 * the bindings through the controller, which affects later reads. Initialize starts the MtsPremium
 * order-information sender and works only once that service can be resolved.
 */
using Awesome.Iiko.ViewSession;
using Ninject;
using Ninject.Modules;
using Plugin.ObneDex.App;
using Plugin.ObneDex.App.DependencyInjection.Modules;
using Plugin.ObneDex.App.Interfaces;
using Resto.Front.Api;
using System;
using Clients.MtsPremium.Interfaces;
using LazyCache;
using Resto.Front.Api.Data.Security;

namespace Plugin.ObneDex
{
    public static class PluginContext
    {
        /// <summary>
        /// If building the controller throws, the static initializer fails and every later use of
        /// PluginContext raises TypeInitializationException.
        /// </summary>
        private readonly static NinjectController Controller = new NinjectController(new PluginContextModule());

        public static IKernel Kernel => Controller.Kernel;

        public static ILog IikoLogger => Kernel.Get<ILog>();

        public static IAppCache AppCache => Kernel.Get<IAppCache>();

        public static ICredentials Credentials => Kernel.Get<ICredentials>();

        public static IServiceProvider Services => Kernel.Get<IServiceProvider>();

        public static ILicensingService Licensing => Kernel.Get<ILicensingService>();

        public static IOperationService Operations => Kernel.Get<IOperationService>();

        public static INotificationService Notifications => Kernel.Get<INotificationService>();

        public static IPluginIntegrationService Integration => Kernel.Get<IPluginIntegrationService>();

        public static IViewSession ViewSession => Kernel.Get<IViewSession>();

        public static IMtsConfig MtsConfig => Kernel.Get<IMtsConfig>();

        public static IConfigurationService Configuration => Kernel.Get<IConfigurationService>();

        public static IMtsPremiumSendOrderInformation MtsPremiumPreference => Kernel.Get<IMtsPremiumSendOrderInformation>();

        public static void ResetModule()
        {
            Controller.ResetModule();
        }

        public static void SetModule(NinjectModule module)
        {
            Controller.SetModule(module);
        }

        public static void Initialize()
        {
            // Each call resolves the service again and calls Start on whatever instance the kernel
            // returns.
            MtsPremiumPreference.Start();
        }
    }
}
