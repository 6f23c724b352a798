// Stand-in for ReactiveUI.Wpf (not served by any registry): RoutedViewHost, mapped to the XAML namespace
// http://reactiveui.net, and WPF view activation (Loaded/Unloaded) that ReactiveUI core loads by itself
// from ReactiveUI.Wpf.Registrations, so that WhenActivated works in the plugin's views.
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    /// <summary>Shows the view of the router's current view model.</summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(
            nameof(Router), typeof(RoutingState), typeof(RoutedViewHost), new PropertyMetadata(null, OnRouterChanged));

        private IDisposable _navigation;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private static void OnRouterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var host = (RoutedViewHost)sender;
            host._navigation?.Dispose();
            host._navigation = (e.NewValue as RoutingState)?.CurrentViewModel.Subscribe(host.Show);
        }

        private void Show(IRoutableViewModel viewModel)
        {
            Dispatcher.Invoke(() =>
            {
                var view = viewModel == null ? null : ViewLocator.Current.ResolveView(viewModel);
                if (view != null)
                {
                    view.ViewModel = viewModel;
                }
                Content = view;
            });
        }
    }

    /// <summary>A WPF element is active while it is loaded.</summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }
}

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction) =>
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
    }
}
