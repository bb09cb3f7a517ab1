using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Cymemex.Common.XMLLibrary
{
    /// <summary>
    /// Loading, XPath queries and XmlSerializer round trips. The serializer is always built for
    /// the object's runtime type.
    /// </summary>
    public static class XML_basics
    {
        /// <summary>
        /// Default namespace of the root of the document last read by LoadDocument; empty when it
        /// has none.
        /// </summary>
        public static string xDefaultNamespace = string.Empty;

        /// <summary>
        /// Reads the file into a document and records its default namespace in xDefaultNamespace.
        /// A missing or malformed file throws.
        /// </summary>
        public static XDocument LoadDocument(string fileName)
        {
            XDocument doc = XDocument.Load(fileName);
            xDefaultNamespace = doc.Root != null ? doc.Root.GetDefaultNamespace().NamespaceName : string.Empty;
            return doc;
        }

        /// <summary>
        /// First element selected by the XPath expression (relative to node; a document's root is
        /// named in the path, e.g. "ICF/IED"), or null. A non-empty prefix is bound to nameSpace,
        /// so the expression can name elements of that namespace as prefix:name.
        /// </summary>
        public static XElement GetSingleElement(XNode node, string xpath, string prefix = "", string nameSpace = "")
        {
            if (node == null)
                return null;
            return node.XPathSelectElement(xpath, Resolver(prefix, nameSpace));
        }

        /// <summary>
        /// Every element selected by the XPath expression, or null when none is.
        /// </summary>
        public static IEnumerable<XElement> GetElementList(XNode node, string xpath, string prefix = "", string nameSpace = "")
        {
            if (node == null)
                return null;
            List<XElement> list = node.XPathSelectElements(xpath, Resolver(prefix, nameSpace)).ToList();
            return list.Count > 0 ? list : null;
        }

        /// <summary>
        /// The element and all its descendants whose local name is name, whatever their namespace,
        /// in document order.
        /// </summary>
        public static IEnumerable<XElement> GetAllElementsWithName(XElement element, string name)
        {
            if (element == null)
                return Enumerable.Empty<XElement>();
            return element.DescendantsAndSelf().Where(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// The object serialized by XmlSerializer, as the root element of a new XmlDocument; null for
        /// a null object or one the serializer cannot write.
        /// </summary>
        public static XmlNode SerializeObjectToXmlNode(this object obj)
        {
            if (obj == null)
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                using (XmlWriter writer = doc.CreateNavigator().AppendChild())
                {
                    new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                }
                return doc.DocumentElement;
            }
            catch (Exception ex)
            {
                Trace.TraceError("XML_basics.SerializeObjectToXmlNode({0}): {1}", obj.GetType().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// An object of the given type read back from the node by XmlSerializer; null when the node
        /// is null or its data do not fit the type.
        /// </summary>
        public static object DeSerializeXmlNodeToObject(this XmlNode node, Type type)
        {
            if (node == null || type == null)
                return null;
            try
            {
                using (XmlNodeReader reader = new XmlNodeReader(node))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("XML_basics.DeSerializeXmlNodeToObject({0}): {1}", type.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Writes (or overwrites) the file with the object serialized as type, indented, in UTF-8.
        /// namespaces, when given, are the prefixes declared on the root element. Errors throw.
        /// </summary>
        public static void SerializeObjectToXmlFile(string fileName, object obj, Type type, XmlSerializerNamespaces namespaces = null)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
            {
                if (namespaces != null)
                    serializer.Serialize(writer, obj, namespaces);
                else
                    serializer.Serialize(writer, obj);
            }
        }

        private static IXmlNamespaceResolver Resolver(string prefix, string nameSpace)
        {
            if (string.IsNullOrEmpty(prefix))
                return null;
            XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
            manager.AddNamespace(prefix, nameSpace ?? string.Empty);
            return manager;
        }
    }
}
