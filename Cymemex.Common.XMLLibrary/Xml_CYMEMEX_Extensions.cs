using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Cymemex.Common.XMLLibrary
{
    /// <summary>
    /// XmlSerializer output of an object as an XElement or a string. The serializer is built for
    /// the object's runtime type.
    /// </summary>
    public static class Xml_CYMEMEX_Extensions
    {
        /// <summary>
        /// The object serialized as a detached element; null for a null object or one the
        /// serializer cannot write. The serializer declares xmlns:xsi and xmlns:xsd on the root
        /// unless removeNamespaces is true (the element's own namespace is kept either way).
        /// </summary>
        public static XElement ToXElement<T>(this T obj, bool removeNamespaces = false)
        {
            if (obj == null)
                return null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                XDocument doc = new XDocument();
                using (XmlWriter writer = doc.CreateWriter())
                {
                    if (removeNamespaces)
                    {
                        XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
                        noNamespaces.Add(string.Empty, string.Empty);
                        serializer.Serialize(writer, obj, noNamespaces);
                    }
                    else
                    {
                        serializer.Serialize(writer, obj);
                    }
                }
                XElement root = doc.Root;
                root.Remove();
                return root;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Xml_CYMEMEX_Extensions.ToXElement({0}): {1}", obj.GetType().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The object serialized as XML text (with its declaration); empty for a null object.
        /// Serialization errors throw.
        /// </summary>
        public static string SerializeObjectToString<T>(this T obj)
        {
            if (obj == null)
                return string.Empty;
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
