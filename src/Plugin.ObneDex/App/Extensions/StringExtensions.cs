/*
 * Parses strings back into objects: FromJson uses Newtonsoft, and FromXml uses XmlSerializer over
 * an XmlReader.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Plugin.ObneDex.App.Extensions
{
    public static class StringExtensions
    {
        public static T FromJson<T>(this string source)
            where T : class
        {
            // Input that is the JSON literal null yields null rather than an object.
            return JsonConvert.DeserializeObject<T>(source);
        }

        public static T FromXml<T>(this string value)
        {
            using (TextReader r = new StringReader(value))
            {
                var s = new XmlSerializer(typeof(T));
                // A null XmlResolver stops the reader from fetching external resources the
                // document refers to, such as an external DTD.
                var rs = new XmlReaderSettings
                {
                    XmlResolver = null
                };
                var rd = XmlReader.Create(r, rs);

                return (T)s.Deserialize(rd);
            }
        }
    }
}
