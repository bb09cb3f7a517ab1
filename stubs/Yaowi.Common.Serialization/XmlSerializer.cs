// Stand-in for Yaowi.Common.Serialization: XmlSerializer, writing an object graph to an XML file together with its runtime type.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    /// <summary>
    /// Writes an object to an XML file whose root element names the object's assembly-qualified type,
    /// so that <see cref="XmlDeserializer"/> gives back an object of the same type without being told it.
    /// The object's body is written by System.Xml.Serialization (public read/write properties and fields).
    /// </summary>
    public class XmlSerializer
    {
        internal const string RootElement = "object";
        internal const string TypeAttribute = "type";

        /// <summary>
        /// False (the default): only objects whose type, generic arguments and element type are marked
        /// [Serializable] are written; any other object is written as null. True: every object is written.
        /// </summary>
        public bool IgnoreSerializableAttribute { get; set; }

        /// <summary>Writes obj to the file at path, replacing it.</summary>
        public void Serialize(object obj, string path)
        {
            if (obj != null && !IgnoreSerializableAttribute && !IsMarkedSerializable(obj.GetType()))
                obj = null;

            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(RootElement);
                if (obj != null)
                {
                    Type type = obj.GetType();
                    writer.WriteAttributeString(TypeAttribute, type.AssemblyQualifiedName);
                    new System.Xml.Serialization.XmlSerializer(type).Serialize(writer, obj);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static bool IsMarkedSerializable(Type type)
        {
            if (!type.IsSerializable)
                return false;
            if (type.HasElementType && !IsMarkedSerializable(type.GetElementType()))
                return false;
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                    if (!IsMarkedSerializable(argument))
                        return false;
            }
            return true;
        }
    }
}
