// Stand-in for Yaowi.Common.Serialization: XmlDeserializer, reading back a file written by XmlSerializer as an object of its stored type.
using System;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    public class XmlDeserializer
    {
        /// <summary>
        /// Reads the file at path and returns the object it holds, of the type stored in it (null when
        /// it holds null). The type is looked up among the loaded assemblies first, whatever their version.
        /// </summary>
        public object Deserialize(string path)
        {
            using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true }))
            {
                reader.MoveToContent();
                if (reader.LocalName != XmlSerializer.RootElement)
                    throw new XmlException("\"" + path + "\" was not written by Yaowi.Common.Serialization.XmlSerializer.");

                string typeName = reader.GetAttribute(XmlSerializer.TypeAttribute);
                if (string.IsNullOrEmpty(typeName) || reader.IsEmptyElement)
                    return null;

                Type type = ResolveType(typeName);
                reader.ReadStartElement();
                reader.MoveToContent();
                return new System.Xml.Serialization.XmlSerializer(type).Deserialize(reader);
            }
        }

        private static Type ResolveType(string typeName)
        {
            Type type = Type.GetType(typeName, LoadAssembly, null, false);
            if (type == null)
                throw new TypeLoadException("The type \"" + typeName + "\" stored in the file can't be found.");
            return type;
        }

        private static Assembly LoadAssembly(AssemblyName name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                ?? Assembly.Load(name);
        }
    }
}
