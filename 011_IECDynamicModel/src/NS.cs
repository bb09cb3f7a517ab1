/*
 * Defines three root shapes for the same NS element of the NSD namespace. NSBase carries the
 * header attributes. NS reads entries grouped under wrapper elements, and NS_A2 reads them
 * directly under the root. Both expose the entries through the same five virtual getters, so
 * callers can use either shape through an NSBase reference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// All three classes share this XmlRoot, so the same root element can be deserialized as
    /// whichever type the caller passes to XmlSerializer.
    /// </summary>
    [XmlRoot(Namespace = "http://www.iec.ch/61850/2016/NSD", ElementName = "NS")]
    public class NSBase
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("version")]
        public string Version { get; set; }
        [XmlAttribute("revision")]
        public string Revision { get; set; }
        [XmlAttribute("release")]
        public string Release { get; set; }
        [XmlAttribute("umlVersion")]
        public string _umlVersion { get; set; }
        [XmlIgnore]
        public string UmlVersion
        {
            get { if (string.IsNullOrEmpty(_umlVersion)) { _umlVersion = ""; } return _umlVersion; }
        }
        [XmlAttribute("descID")]
        public string _descId { get; set; }
        [XmlIgnore]
        public string DescId
        {
            get { if (string.IsNullOrEmpty(_descId)) { _descId = ""; } return _descId; }
        }
        [XmlElement("Changes")]
        public Changes Changes { get; set; }
        [XmlElement("DependsOn")]
        public DependsOn DependsOn { get; set; }
        /// <summary>
        /// The base getters return null. Only a subclass override yields entries.
        /// </summary>
        public virtual List<Enumeration> GetEnumerations()
        {
            return null;
        }
        public virtual List<LNClass> GetLNClasses()
        {
            return null;
        }
        public virtual List<AbstractLNClass> GetAbstractLNClasses()
        {
            return null;
        }
        public virtual List<ConstructedAttribute> GetConstructedAttributes()
        {
            return null;
        }
        public virtual List<CDC> GetCDCs()
        {
            return null;
        }
    }

    /// <summary>
    /// This shape reads entries grouped under wrapper elements such as Enumerations and CDCs.
    /// </summary>
    [XmlRoot(Namespace = "http://www.iec.ch/61850/2016/NSD", ElementName = "NS")]
    public class NS : NSBase
    {
        [XmlElement("Abbreviations")]
        public Abbreviations Abbreviations { get; set; }
        [XmlElement("Enumerations")]
        public Enumerations Enumerations { get; set; }
        [XmlElement("LNClasses")]
        public LNClasses LNClasses { get; set; }
        [XmlElement("ConstructedAttributes")]
        public ConstructedAttributes ConstructedAttributes { get; set; }
        [XmlElement("CDCs")]
        public CDCs CDCs { get; set; }

        public override List<Enumeration> GetEnumerations()
        {
            // Returns an empty list if the file has no Enumerations element, so callers that add
            // or walk the result still work.
            return Enumerations?.Enumeration ?? new List<Enumeration>();
        }
        public override List<LNClass> GetLNClasses()
        {
            // The same wrapper rule holds for the other getters: a missing wrapper element gives
            // an empty list.
            return LNClasses?.LNClass ?? new List<LNClass>();
        }
        public override List<AbstractLNClass> GetAbstractLNClasses()
        {
            return LNClasses?.AbstractLNClass ?? new List<AbstractLNClass>();
        }
        public override List<ConstructedAttribute> GetConstructedAttributes()
        {
            return ConstructedAttributes?.ConstructedAttribute ?? new List<ConstructedAttribute>();
        }
        public override List<CDC> GetCDCs()
        {
            return CDCs?.Cdc ?? new List<CDC>();
        }

    }

    /// <summary>
    /// This shape reads Enumeration, LNClass, CDC and the other entries as direct children of the
    /// root, with no wrapper elements.
    /// </summary>
    [XmlRoot(Namespace = "http://www.iec.ch/61850/2016/NSD", ElementName = "NS")]
    public class NS_A2 : NSBase
    {
        [XmlElement("Enumeration")]
        public List<Enumeration> Enumeration { get; set; }
        [XmlElement("AbstractLNClass")]
        public List<AbstractLNClass> AbstractLNClass { get; set; }
        [XmlElement("LNClass")]
        public List<LNClass> LNClass { get; set; }
        [XmlElement("ConstructedAttribute")]
        public List<ConstructedAttribute> ConstructedAttribute { get; set; }
        [XmlElement("CDC")]
        public List<CDC> Cdc { get; set; }

        /// <summary>
        /// Unlike NS, these getters return the list properties unchanged, with no empty-list
        /// substitute.
        /// </summary>
        public override List<Enumeration> GetEnumerations()
        {
            return Enumeration;
        }
        public override List<LNClass> GetLNClasses()
        {
            return LNClass;
        }
        public override List<AbstractLNClass> GetAbstractLNClasses()
        {
            return AbstractLNClass;
        }
        public override List<ConstructedAttribute> GetConstructedAttributes()
        {
            return ConstructedAttribute;
        }
        public override List<CDC> GetCDCs()
        {
            return Cdc;
        }
    }
}
