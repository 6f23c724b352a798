/*
 * Loads and saves the plugin's MtsConfig as XML in the platform's configs directory. Load prefers
 * that file. If it is absent, Load falls back to a base file beside the plugin assembly, then to
 * MtsConfig.Default. In both fallback cases it writes the result to the configs directory, so
 * later loads read that file directly.
 */
using Clients.MtsPremium.Models;

using Plugin.ObneDex.App.Extensions;

using System.IO;
using System.Reflection;

namespace Plugin.ObneDex.App.Helpers
{
    internal static class ObmenoConfigHelper
    {
        private const string BaseConfigFileName = "base.obnedex_config.xml";
        private const string ObmenoConfigFileName = "obmeno_config.xml";

        public static MtsConfig Load()
        {
            var configPath = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ObmenoConfigFileName);

            MtsConfig config = MtsConfig.Default;

            if (File.Exists(configPath))
            {
                return File.ReadAllText(configPath).FromXml<MtsConfig>();
            }
            else
            {
                // The base file is looked up in the directory of the executing plugin assembly,
                // not in the configs directory.
                configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);

                if (File.Exists(configPath))
                {
                    config = File.ReadAllText(configPath).FromXml<MtsConfig>();

                    Save(config);

                    return config;
                }
                
                // This runs only when neither file exists: the default config is written so the
                // next Load finds it.
                Save(config);

                return config;
            }
        }

        public static void Save(MtsConfig config)
        {
            File.WriteAllText(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ObmenoConfigFileName), config.ToXml());
        }
    }
}
