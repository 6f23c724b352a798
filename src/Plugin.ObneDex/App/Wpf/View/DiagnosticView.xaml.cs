using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using Plugin.ObneDex.App.Wpf.ViewModel;
#pragma warning disable 1591

namespace Plugin.ObneDex.App.Wpf.View
{
    public partial class DiagnosticView : IViewFor<DiagnosticViewModel>
    {
        public DiagnosticView()
        {
            InitializeComponent();
            // The view creates its own view model. A later assignment replaces it, and the
            // WhenAnyValue binding pushes the new one into DataContext.
            ViewModel = new DiagnosticViewModel();

            this.WhenActivated(d =>
            {
                /* Handle view activation etc in here. This code will
                 * execute when the View is constructed and bound to
                 * a ViewModel. */
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(d);
            });
        }

        public DiagnosticViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning a non-matching type throws InvalidCastException.
            set => ViewModel = (DiagnosticViewModel)value;
        }
    }
}
