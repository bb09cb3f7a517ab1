/*
 * Reads an attribute list from an XML file in the models database folder into a CommonAttributes
 * object, but only when that file exists. The CommonAttribsMainVM constructor does the reading
 * through a serializer shared by all instances. CommonAttributes holds a revision string, turned
 * into a Version when read, and the attribute list. Each CommonAttrib fills public fields from XML
 * attributes and exposes them through wrappers, passing Desc through a translation lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace EldeRo.ViewModels
{
    public class CommonAttribsMainVM
    {
        internal const string CommonAttribsFileName = "CommonAttributes.xml";
        /// <summary>
        /// Created once and reused by every instance, so the serializer for this type is built only
        /// once.
        /// </summary>
        private static readonly XmlSerializer CommonAttributesSerializer =
            new XmlSerializer(typeof(CommonAttributes));

        public CommonAttributes CommonAttributesVM { get; private set; }

        /// <summary>
        /// If the file is absent, CommonAttributesVM stays null, so callers must handle a null
        /// result.
        /// </summary>
        internal CommonAttribsMainVM()
        {
            // Datos Attributes
            if (File.Exists(Constants.ModelsDatabaseFolder + CommonAttribsFileName))
            {
                using(var reader = XmlReader.Create(Constants.ModelsDatabaseFolder + CommonAttribsFileName))
                {
                    CommonAttributesVM = (CommonAttributes)CommonAttributesSerializer.Deserialize(reader);
                }
            }
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "CommonAttributes")]
    public class CommonAttributes
    {
        [XmlElement("Revision")]
        public Revision VersionNode { get; set; }

        /// <summary>
        /// Parsed again on every read; a missing Revision element or a Rev that is not a version
        /// string makes it throw, while "1.2" gives major 1 and minor 2.
        /// </summary>
        public Version Version => Version.Parse(VersionNode.Rev);

        /// <summary>
        /// Each Attrib element sits directly under the root, with no wrapping list element.
        /// </summary>
        [XmlElement("Attrib")]
        public List<CommonAttrib> CommonAttribs { get; set; }

        public class Revision
        {
            [XmlAttribute("Rev")]
            public string Rev;

            public Revision()
            {

            }
        }
    }

    [Serializable]
    public class CommonAttrib
    {
		[XmlAttribute("id")]public string id;
		[XmlAttribute("desc")]public string desc;
		/// <summary>
		/// The value is read as an int, so a non-numeric length attribute makes deserialization
		/// fail.
		/// </summary>
		[XmlAttribute("length")]public int length;
		[XmlAttribute("value")]public string value;

        /// <summary>
        /// Looked up again on every read, so it follows the current translation.
        /// </summary>
        [XmlIgnore]
        public string Desc => UITextLookupConverter.Traduccion(desc);

        [XmlIgnore]
        public int Length => length;

        [XmlIgnore]
        public string Value { get => value; set => this.value = value; }
    }
}
