using ReactiveUI;
using Resto.Front.Api.UI;
using Splat;
using Plugin.ObneDex.App.Wpf.ViewModel;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
#pragma warning disable 1591

namespace Plugin.ObneDex.App.Wpf.View
{
    public partial class ConfigurationView : IViewFor<ConfigurationViewModel>
    {
        public ConfigurationView(IViewManager viewManager)
        {
            InitializeComponent();
            // The view builds its own view model and passes itself in, so the view model exists
            // before activation binds DataContext and Router.
            ViewModel = new ConfigurationViewModel(viewManager, this);

            this.WhenActivated(d =>
            {
                /* Handle view activation etc in here. This code will
                 * execute when the View is constructed and bound to
                 * a ViewModel. */
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                /* ViewModel's Router gets bound to the View's
                 * RoutedViewHost, which will handle navigation for us. */
                this.OneWayBind(ViewModel, vm => vm.Router, v => v.Navigate.Router)
                    .DisposeWith(d);

                // The final true makes the handler run even when the control has already marked
                // the mouse-down as handled. A plain event subscription would miss those clicks.
                TokenValue.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s,e) =>
                {
                    ViewModel.InputText(s);
                }), true);
                LocationIdValue.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
                {
                    ViewModel.InputText(s);
                }), true);
            });
        }

        public ConfigurationViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning anything other than a ConfigurationViewModel throws InvalidCastException;
            // null passes through.
            set => ViewModel = (ConfigurationViewModel)value;
        }

    }
}
