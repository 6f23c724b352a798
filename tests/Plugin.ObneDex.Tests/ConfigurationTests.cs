/*
 * Tests where the plugin reads its MTS config from and where it saves it. Each Load call builds a
 * fresh host whose configs folder already holds a config file, optionally deletes that file, and
 * then reads the config through PluginContext. The first test checks the order of fallbacks: the
 * configs-folder file, then a base file beside the plugin assembly, then defaults. The second test
 * checks that a saved config is used by the order handlers that are already running.
 */
using System.IO;
using System.Linq;
using Clients.MtsPremium.Models;
using MtsPremium.Server;
using Plugin.ObneDex.App.Extensions;
using Xunit;

namespace Plugin.ObneDex.Tests
{
    public class ConfigurationTests
    {
        private static MtsConfig Load(bool withConfigsFile)
        {
            // startPlugin false resets the plugin's static state without registering handlers, so
            // only configuration loading is exercised.
            using (var plugin = new PluginHost(startPlugin: false))
            {
                var path = Path.Combine(plugin.ConfigsDirectory, "obmeno_config.xml");
                // Deleting the file written by the PluginHost constructor forces the lookup to
                // fall back to the base file or to defaults.
                if (!withConfigsFile)
                {
                    File.Delete(path);
                }
                var config = (MtsConfig)PluginContext.Configuration.GetMtsConfig();
                // The file is read after GetMtsConfig, even when it was just deleted, so this
                // asserts that loading writes the resolved config back into the configs folder.
                Assert.Equal(config.LocationId, File.ReadAllText(path).FromXml<MtsConfig>().LocationId);
                return config;
            }
        }

        [Fact]
        public void ConfigIsReadFromConfigsFolderElseBaseFileElseDefault()
        {
            // With neither the configs file nor the base file present, LocationId and
            // AuthorizationToken both come back as "0".
            Assert.Equal("0", Load(withConfigsFile: false).LocationId);
            Assert.Equal("0", Load(withConfigsFile: false).AuthorizationToken);

            // The base file sits next to the plugin assembly rather than in the temporary configs
            // folder, so it outlives the host and must be removed in the finally block.
            var basePath = Path.Combine(Path.GetDirectoryName(typeof(PluginContext).Assembly.Location), "base.obnedex_config.xml");
            File.WriteAllText(basePath, new MtsConfig { AuthorizationToken = "base-token", LocationId = "base-location" }.ToXml());
            try
            {
                Assert.Equal("base-location", Load(withConfigsFile: false).LocationId);
                // When both files exist, the configs-folder file (location-1) takes precedence
                // over the base file.
                Assert.Equal(PluginHost.LocationId, Load(withConfigsFile: true).LocationId);
            }
            finally
            {
                File.Delete(basePath);
            }
        }

        [Fact]
        public void SavedConfigReachesListeningHandlers()
        {
            using (var plugin = new PluginHost())
            {
                // Only location-2 is left on the server, so the final history entry proves the
                // newly saved values were used, not the ones loaded at startup.
                plugin.Server.Locations.Clear();
                plugin.Server.Locations.Add(new Location { Id = "location-2", Token = "token-2", Address = "Казань" });
                var config = new MtsConfig { AuthorizationToken = "token-2", LocationId = "location-2", ServiceUrl = plugin.Server.Address };

                Assert.True(PluginContext.Configuration.Save(config));

                Assert.Equal("location-2", PluginContext.Configuration.GetMtsConfig().LocationId);
                Assert.Equal("token-2", File.ReadAllText(Path.Combine(plugin.ConfigsDirectory, "obmeno_config.xml")).FromXml<MtsConfig>().AuthorizationToken);
                // Scan, payment screen and close drive the running handlers; the single history
                // entry must carry the saved location.
                plugin.Host.ScanBarcode(plugin.Order, plugin.PremiumLink);
                plugin.Host.GoToPaymentScreen(plugin.Order);
                plugin.Host.CloseOrder(plugin.Order);
                Assert.Equal("location-2", plugin.Server.History.Single().LocationId);
            }
        }
    }
}
