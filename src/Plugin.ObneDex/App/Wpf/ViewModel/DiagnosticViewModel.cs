/*
 * Turns the diagnostic service's change stream into a read-only observable collection. Connect
 * emits change sets, Bind applies each set to the collection assigned to _diagnostics, and
 * Subscribe starts the flow, all in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using DynamicData;
using Ninject;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Wpf.Model;
using ReactiveUI;

namespace Plugin.ObneDex.App.Wpf.ViewModel
{
    public class DiagnosticViewModel : ReactiveObject
    {
        private readonly ReadOnlyObservableCollection<DiagnosticDto> _diagnostics;

        public DiagnosticViewModel()
        {
            PluginContext.Kernel.Get<IDiagnosticService>()
                .Connect()
                .Bind(out _diagnostics)
                .Subscribe();
        }

        public ReadOnlyObservableCollection<DiagnosticDto> Diagnostics => _diagnostics;
    }
}
