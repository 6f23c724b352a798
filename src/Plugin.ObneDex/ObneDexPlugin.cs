/*
 * The plugin's entry object. Its constructor points the global Serilog logger at the host sink,
 * passes the subscription stack to Plugin.Run, and then initialises the shared context. Dispose
 * unwinds in reverse order: it pops the stacked disposables last-in first, then stops the
 * preference component and the plugin.
 */
using Plugin.Extension;
using Resto.Front.Api;
using Serilog;
using System;
using System.Collections.Generic;

namespace Plugin.ObneDex
{
    /// <summary>
    /// Точка входа, которую создаёт iikoFront при загрузке плагина
    /// </summary>
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class ObneDexPlugin : IFrontPlugin
    {
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        public ObneDexPlugin()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.IikoSink()
                .CreateLogger();

            Plugin.Run(_subscriptions);
            PluginContext.Initialize();
        }

        public void Dispose()
        {
            while (_subscriptions.Count > 0)
            {
                // Null entries are skipped, and the loop ends only when the stack is empty.
                _subscriptions.Pop()?.Dispose();
            }

            PluginContext.MtsPremiumPreference.Stop();
            Plugin.Stop();
        }
    }
}
