/*
 * Wraps a value so that Json.NET serializes it under the "data" property.
 */
using Newtonsoft.Json;

namespace Plugin.ObneDex.App.Models
{
    public class OrderExternalData<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
