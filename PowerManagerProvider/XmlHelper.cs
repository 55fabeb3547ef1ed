using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PowerManagerProvider
{
    /// <summary>
    /// Contains helper methods for XML serialization.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Serializes any object to its XML string representation.
        /// </summary>
        /// <typeparam name="T">Type of object to serialize.</typeparam>
        /// <param name="XMLObj">Object to serialize.</param>
        /// <param name="encoding">Data encoding.</param>
        /// <param name="removeNamespace">Option to remove xml base namespace.</param>
        /// <returns>XML string representation of XML object.</returns>
        public static string SerializeToXmlString<T>(T XMLObj, Encoding encoding, bool removeNamespace)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(T));

            using (MemoryStream MS = new MemoryStream())
            {
                using (TextWriter TW = new StreamWriter(MS, encoding))
                {
                    if (removeNamespace)
                    {
                        var ns = new XmlSerializerNamespaces();
                        ns.Add("", "schemas-hp-com.casl");
                        Serializer.Serialize(TW, XMLObj, ns);
                    }
                    else //return with default namespace
                    {
                        Serializer.Serialize(TW, XMLObj);
                    }
                    return encoding.GetString(MS.ToArray());
                }
            }
        }

        /// <summary>
        /// Desearializes an object from its XML representation.
        /// </summary>
        /// <typeparam name="T">Type to deserialize.</typeparam>
        /// <param name="XML">XML string containing data representation of an object.</param>
        /// <returns>Desearialized object as type specified.</returns>
        public static T DeserializeFromXmlString<T>(string XML)
        {
            XmlSerializer Serializer = new XmlSerializer(typeof(T));

            using (var textReader = new StringReader(XML))
            {
                return (T)Serializer.Deserialize(textReader);
            }
        }
    }
}
