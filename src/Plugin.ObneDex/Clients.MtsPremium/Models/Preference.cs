/*
 * One applied benefit as sent in history items: Type goes out as its enum name string, and Percent
 * and Size as JSON numbers under lowercase keys.
 */
using Clients.MtsPremium.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.MtsPremium.Models
{
    public class Preference
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PreferenceType Type { get; set; }

        [JsonProperty("percent")]
        public decimal Percent { get; set; }

        [JsonProperty("size")]
        public decimal Size { get; set; }
    }
}
