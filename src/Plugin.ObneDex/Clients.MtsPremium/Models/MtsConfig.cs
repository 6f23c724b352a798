/*
 * Settable connection settings; Default builds a fresh instance on every read, so changing one
 * never alters later defaults.
 */
using Clients.MtsPremium.Interfaces;

namespace Clients.MtsPremium.Models
{
    public class MtsConfig : IMtsConfig
    {
        public string AuthorizationToken { get; set; }

        public string LocationId { get; set; }

        public string ServiceUrl { get; set; }

        public static MtsConfig Default => new MtsConfig
        {
            AuthorizationToken = "0",
            LocationId = "0",
            ServiceUrl = "https://premium.obmeno.ru/api"
        };
    }
}
