/*
 * Keeps the plugin's configuration in the shared app cache for 30 minutes and loads it through the
 * helper when the entry is missing. On save it writes through the helper, replaces the cached
 * entry and pushes the new value to subscribers of MtsConfigObserver. It also opens the
 * configuration dialog on the WPF dispatcher thread.
 */
using Plugin.ObneDex.App.Helpers;
using System;
using Resto.Front.Api.UI;
using System.Reactive.Subjects;
using Plugin.ObneDex.App.Interfaces;
using Plugin.ObneDex.App.Wpf.View;
using Clients.MtsPremium.Models;
using Clients.MtsPremium.Interfaces;
using LazyCache;

namespace Plugin.ObneDex.App.Workers
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly string _mtsConfigCacheKey = "MtsConfig";

        public ISubject<IMtsConfig> MtsConfigObserver { get; set; } = new Subject<IMtsConfig>();

        public IMtsConfig GetMtsConfig()
        {
            // The loader runs only when the key is absent or expired, and the 30-minute expiry is
            // absolute, so a change made outside Save is seen only after that time.
            return PluginContext.AppCache.GetOrAdd(_mtsConfigCacheKey, () => ObmenoConfigHelper.Load(), DateTimeOffset.Now.AddMinutes(30));
        }

        public bool Save(MtsConfig config)
        {
            try
            {
                ObmenoConfigHelper.Save(config);

                // The entry is removed before it is added so that the saved object replaces the
                // cached one with a fresh 30-minute expiry.
                PluginContext.AppCache.Remove(_mtsConfigCacheKey);
                PluginContext.AppCache.Add(_mtsConfigCacheKey, config, DateTimeOffset.Now.AddMinutes(30));

                // Subscribers are notified only after the write and the cache update succeed. An
                // exception thrown by a subscriber is caught below, so Save returns false even
                // though the file was already written.
                this.MtsConfigObserver.OnNext(config);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "При сохранении настроек MTS Premium произошел сбой: {0}", e.Message);
                return false;
            }

            return true;
        }

        public void ShowCongiguration(IViewManager viewManager)
        {
            // Invoke blocks the caller until the modal dialog closes.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var configurationView = new ConfigurationView(viewManager);
                configurationView.ShowDialog();
                System.Diagnostics.Trace.WriteLine($"[{DateTimeOffset.Now}] close config window");
            });
        }
    }
}
