/*
 * ReactiveUI view for a dialog that asks the user to confirm a configuration. When the view
 * activates, it mirrors ViewModel into DataContext, binds the view model's Address to a text
 * block, and wires the Back and Accept buttons to the view model's navigation commands. Every
 * binding is added to the activation disposable, so all of them are torn down when the view
 * deactivates.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;
using Plugin.ObneDex.App.Wpf.ViewModel;
#pragma warning disable 1591

namespace Plugin.ObneDex.App.Wpf.View
{
    public partial class ConfirmConfigurationDialogView : UserControl, IViewFor<ConfirmConfigurationDialogViewModel>
    {
        public ConfirmConfigurationDialogView()
        {
            InitializeComponent();

            /* This code will execute when the View is constructed and bound to a ViewModel. */
            this.WhenActivated(d =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);

                // This uses a two-way Bind, but the target is a TextBlock, so values only flow
                // from Address to the display.
                this.Bind(ViewModel, vm => vm.Address, v => v.AddressTextBlock.Text).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.NavigateBackCommand, v => v.BackButton).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.NavigateAcceptCommand, v => v.AcceptButton).DisposeWith(d);
            });
        }

        public ConfirmConfigurationDialogViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning any object that is not a ConfirmConfigurationDialogViewModel through the
            // non-generic interface throws InvalidCastException; null passes through.
            set => ViewModel = (ConfirmConfigurationDialogViewModel)value;
        }
    }
}
