/*
 * Configuration contract. It exposes a subject for pushing and observing MTS config changes,
 * reading the current config and saving a concrete config with a success flag. It also shows the
 * settings view through a view manager.
 */
using System.Reactive.Subjects;
using Clients.MtsPremium.Interfaces;
using Clients.MtsPremium.Models;
using Resto.Front.Api.UI;

namespace Plugin.ObneDex.App.Interfaces
{
    public interface IConfigurationService
    {
        ISubject<IMtsConfig> MtsConfigObserver { get; set; }
        Clients.MtsPremium.Interfaces.IMtsConfig GetMtsConfig();
        bool Save(MtsConfig config);
        void ShowCongiguration(IViewManager viewManager);
    }
}
