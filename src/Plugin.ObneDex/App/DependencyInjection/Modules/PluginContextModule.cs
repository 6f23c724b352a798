/*
 * Registers the plugin's services with Ninject. The cache, plugin services and view session are
 * singletons. The iiko Front API objects are fetched from the static plugin context each time they
 * are resolved, since they have no scope. The premium client is built fresh per resolution from
 * the current MTS configuration and the shared application cache.
 */
using LazyCache;
using Ninject.Modules;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Services;
using Plugin.ObneDex.App.Workers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using System;
using Awesome.Iiko.ViewSession;
using Awesome.Iiko.ViewSession.Enums;
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Interfaces;

namespace Plugin.ObneDex.App.DependencyInjection.Modules
{
    public class PluginContextModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IAppCache>().ToMethod(context => new CachingService()).InSingletonScope();
            Bind<ILog>().ToMethod(context => Resto.Front.Api.PluginContext.Log); // Для логгирования
            // With no scope set, every resolution of credentials calls AuthenticateByPin again
            // rather than reusing one result.
            Bind<ICredentials>().ToMethod(context => Resto.Front.Api.PluginContext.Operations.AuthenticateByPin("PIN_PLACEHOLDER")); // Учётка для доступа к сервисам
            Bind<IServiceProvider>().ToMethod(context => Resto.Front.Api.PluginContext.Services); // Контейнер с сервисами
            Bind<IOperationService>().ToMethod(context => Resto.Front.Api.PluginContext.Operations); // Для выполнения операций в iiko Front
            Bind<INotificationService>().ToMethod(context => Resto.Front.Api.PluginContext.Notifications); // Сервис оповещений
            Bind<IPluginIntegrationService>().ToMethod(context => Resto.Front.Api.PluginContext.Integration); // Сервис интеграции плагинов

            Bind<IMtsPremiumHelper>().To<ObneDexHelper>().InSingletonScope();
            Bind<IMtsPremiumNotificationService>().To<ObneDexNotificationService>().InSingletonScope();

            Bind<IMtsPremiumSendOrderInformation>().To<MtsPremiumSendOrderInformation>().InSingletonScope();

            Bind<IDiagnosticService>().To<DiagnosticService>().InSingletonScope();
            Bind<IConfigurationService>().To<ConfigurationService>().InSingletonScope();
            
            // Bound through Kernel, so one view session with automatic attaching serves every
            // consumer.
            Kernel.Bind<IViewSession>().ToMethod(context => new ViewSession(ProcessAttachingType.Auto))
                .InSingletonScope();

            MtsClientsLoad();
        }

        private void MtsClientsLoad()
        {
            // The scope callback returns a new object each time, so every resolution builds its
            // own client. Each client gets whatever configuration is current at that moment.
            Kernel.Bind<IPremiumClient>()
                .ToMethod(context => new PremiumClient(PluginContext.Configuration.GetMtsConfig(), PluginContext.AppCache))
                .InScope(ctx => new object());
        }
    }
}
