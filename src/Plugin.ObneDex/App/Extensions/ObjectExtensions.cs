/*
 * Turns objects into text: ToJson writes JSON with Newtonsoft and ToXml writes XML with
 * XmlSerializer, and both return a string.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;

namespace Plugin.ObneDex.App.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object source, Formatting formatting = Formatting.Indented)
        {
            var settings = new JsonSerializerSettings
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            // A null source gives an empty string rather than the JSON literal null, and reference
            // loops are skipped instead of throwing.
            return source != null ? JsonConvert.SerializeObject(source, settings) : string.Empty;
        }

        public static string ToXml<T>(this T source)
            where T : class
        {
            // The serializer is built for the declared type T, not for the runtime type of source.
            var serializer = new XmlSerializer(typeof(T));
            using (var sw = new StringWriter())
            {
                serializer.Serialize(sw, source);
                return sw.ToString();
            }
        }
    }
}
