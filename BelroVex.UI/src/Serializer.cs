using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BelroVex.UI
{
    /// <summary>
    /// Object serialize/deserialize helper
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Serialize object to Xml
        /// </summary>
        /// <typeparam name="T">Type of object to serialize.</typeparam>
        /// <param name="toSerialize">Whole object info to serialize.</param>
        /// <returns>Xml string of object.</returns>
        public static string SerializeObject<T>(this T toSerialize)
        {
            // The runtime type is used, so fields of a subclass are written even when T is a base
            // type.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            var textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }

        /// <summary>
        /// Deserialize object from Xml
        /// </summary>
        /// <typeparam name="T">Type of object to deserialize.</typeparam>
        /// <param name="fromSerialize">Whole object info to deserialize.</param>
        /// <returns>Object instance of T type built from Xml source. Null in case of empty source.</returns>
        public static T DeserializeObject<T>(this string fromSerialize) where T : class
        {
            // Null or empty input gives null instead of an exception.
            if (string.IsNullOrEmpty(fromSerialize))
            {
                return null;
            }
            var textReader = new StringReader(fromSerialize);
            // Reading uses typeof(T). XML written from a subclass has a root element that T may
            // not accept.
            var xmlSerializer = new XmlSerializer(typeof(T));
            // Any DTD makes the reader throw, and with no resolver no external entity or schema is
            // ever fetched.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var xmlReader = XmlReader.Create(textReader, readerSettings))
            {
                return xmlSerializer.Deserialize(xmlReader) as T;
            }
        }
    }
}
