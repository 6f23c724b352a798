/*
 * Exposes diagnostic entries as a DynamicData change-set stream, with start/stop control and
 * asynchronous display of information.
 */
using System;
using System.Threading.Tasks;
using DynamicData;
using Plugin.ObneDex.App.Wpf.Model;

namespace Plugin.ObneDex.App.Interfaces
{
    public interface IDiagnosticService
    {
        IObservable<IChangeSet<DiagnosticDto>> Connect();
        void Start();
        void Stop();
        Task ShowInformation();
    }
}
