/*
 * A settings screen model that loads the saved token and location id into the view and lets the
 * cashier edit either field through the host's on-screen keyboard. Once both fields are non-empty,
 * it checks them by fetching the location from the premium service. A successful fetch routes to
 * the confirmation view model with the new config, the returned address and the view's Close.
 */
using System;
using System.Windows.Controls;
using Clients.MtsPremium.Clients;
using Clients.MtsPremium.Models;
using Plugin.ObneDex.App.Wpf.View;
using ReactiveUI;
using Resto.Front.Api.UI;
using Splat;

namespace Plugin.ObneDex.App.Wpf.ViewModel
{
    public class ConfigurationViewModel : ReactiveObject, IScreen
    {
        private readonly IViewManager _viewManager;
        private readonly ConfigurationView _view;

        public ConfigurationViewModel(IViewManager viewManager, ConfigurationView view)
        {
            _viewManager = viewManager;
            _view = view;

            // This must be registered before any navigation, because the router's view host
            // resolves the view for ConfirmConfigurationDialogViewModel through this locator; each
            // new instance registers the factory again.
            Locator.CurrentMutable.Register(() => new ConfirmConfigurationDialogView(), typeof(IViewFor<ConfirmConfigurationDialogViewModel>));

            var config = PluginContext.Configuration.GetMtsConfig();
            _view.TokenValue.Text = config.AuthorizationToken;
            _view.LocationIdValue.Text = config.LocationId;
        }

        public RoutingState Router { get; } = new RoutingState();

        /// <summary>
        /// Заполняет нажатое поле с экранной клавиатуры iikoFront и, когда заданы токен и Id локации,
        /// запрашивает адрес точки и переходит к подтверждению настроек
        /// </summary>
        /// <param name="sender">Поле ввода</param>
        public void InputText(object sender)
        {
            var textBox = (TextBox)sender;
            // The caption depends on which box was pressed: the token box gets the token caption,
            // and any other box gets the location id caption.
            var text = _viewManager.ShowKeyboard(textBox == _view.TokenValue ? "Токен МТС Pass" : "Id локации МТС Pass", textBox.Text);
            // A null result leaves the field and both validation messages as they were.
            if (text == null)
            {
                return;
            }
            textBox.Text = text.Trim();

            // Both messages are recomputed after every edit, so filling one field clears its
            // message while the other message may remain.
            _view.TokenValidationValue.Text = string.IsNullOrEmpty(_view.TokenValue.Text) ? "Укажите токен МТС Pass" : string.Empty;
            _view.LocationIdValidationValue.Text = string.IsNullOrEmpty(_view.LocationIdValue.Text) ? "Укажите Id локации МТС Pass" : string.Empty;
            if (string.IsNullOrEmpty(_view.TokenValue.Text) || string.IsNullOrEmpty(_view.LocationIdValue.Text))
            {
                return;
            }

            // ServiceUrl is taken from the saved config rather than the view, so only the token
            // and the location id can be changed here.
            var config = new MtsConfig
            {
                AuthorizationToken = _view.TokenValue.Text,
                LocationId = _view.LocationIdValue.Text,
                ServiceUrl = PluginContext.Configuration.GetMtsConfig().ServiceUrl
            };
            // A new client is built on every check, using the entered values; because
            // GetLocationData caches successes by URL, token and location id, repeating the same
            // pair within five minutes reuses the stored answer.
            var location = new PremiumClient(config, PluginContext.AppCache).GetLocationData(config.LocationId);
            // A failed request, or a success with no data, puts the error under the location field
            // and stays on this screen.
            if (!location.IsSuccessful || location.Data == null)
            {
                _view.LocationIdValidationValue.Text = "Не удалось получить данные о точке, проверьте токен и Id локации";
                return;
            }

            // ReactiveCommand.Execute returns a cold observable, so the command runs and the
            // navigation happens only because of Subscribe.
            Router.Navigate.Execute(new ConfirmConfigurationDialogViewModel(this, config, location.Data.Address, _view.Close)).Subscribe();
        }
    }
}
