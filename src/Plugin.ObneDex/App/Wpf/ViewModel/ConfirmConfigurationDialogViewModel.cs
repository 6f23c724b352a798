/*
 * A routed view model that shows the checked location address and holds the settings awaiting
 * approval. Accepting saves the config and closes the settings window only when Save returns true.
 * Going back pops this model off the host screen's router, which returns to the settings form.
 */
using System;
using System.Reactive;
using Clients.MtsPremium.Models;
using ReactiveUI;

namespace Plugin.ObneDex.App.Wpf.ViewModel
{
    public class ConfirmConfigurationDialogViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <param name="hostScreen">Окно настроек</param>
        /// <param name="config">Настройки, которые сохраняются по подтверждению</param>
        /// <param name="address">Адрес точки в МТС Premium</param>
        /// <param name="close">Закрывает окно настроек</param>
        public ConfirmConfigurationDialogViewModel(IScreen hostScreen, MtsConfig config, string address, Action close)
        {
            HostScreen = hostScreen;
            Address = address;

            NavigateAcceptCommand = ReactiveCommand.Create(() =>
            {
                // When Save returns false, the settings window stays open on this confirmation
                // view.
                if (PluginContext.Configuration.Save(config))
                {
                    close();
                }
            });
            NavigateBackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute());
        }

        public string UrlPathSegment => "confirm-configuration";

        public IScreen HostScreen { get; }

        public string Address { get; set; }

        public ReactiveCommand<Unit, Unit> NavigateAcceptCommand { get; }

        public ReactiveCommand<Unit, IRoutableViewModel> NavigateBackCommand { get; }
    }
}
