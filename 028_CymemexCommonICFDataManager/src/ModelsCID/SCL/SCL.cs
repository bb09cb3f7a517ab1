using System.Xml;
using System.Xml.Serialization;

// The IEC 61850-6 SCL schema classes (this folder) are declared, as xsd.exe generates them,
// outside any C# namespace: the parts use them with no using directive. Their XML namespace is
// http://www.iec.ch/61850/2003/SCL.

/// <summary>
/// Root of an IEC 61850-6 SCL file (CID, ICD, IID, SCD), as read and written by CIDLoader
/// with XmlSerializer. Ed1, Ed2 (2007B) and Ed2.1 (2007B4) files share these classes.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
[XmlRoot("SCL", Namespace = "http://www.iec.ch/61850/2003/SCL", IsNullable = false)]
public partial class SCL : tBaseElement
{
    /// <summary>
    /// Edition of the file being read or written. CIDLoader sets these before every
    /// Deserialize/Serialize call; the Ed2-only parts of the root are written only when set.
    /// </summary>
    public static bool Version2 { get; set; }
    public static bool Version2r2 { get; set; }
    /// <summary>
    /// Set by SaveCID2File from the first IED of the model being saved.
    /// </summary>
    public static bool IsDynamicModel { get; set; }

    public tHeader Header { get; set; }

    /// <summary>
    /// Substation sections are not edited by the tool: they are kept as read and written back
    /// in their place.
    /// </summary>
    [XmlAnyElement("Substation", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] Substation { get; set; }

    public tCommunication Communication { get; set; }

    [XmlElement("IED")]
    public tIED[] IED { get; set; }

    public tDataTypeTemplates DataTypeTemplates { get; set; }

    /// <summary>
    /// Line (Ed2) and Process (Ed2.1) sections, kept as read.
    /// </summary>
    [XmlAnyElement("Line", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] Line { get; set; }

    [XmlAnyElement("Process", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] Process { get; set; }

    [XmlAttribute]
    public string version { get; set; }

    [XmlAttribute]
    public string revision { get; set; }

    /// <summary>
    /// Ed2.1 release number; 0 when the file has none.
    /// </summary>
    [XmlAttribute]
    public byte release { get; set; }

    /// <summary>
    /// The ICF IED this SCL belongs to (IED.RelatedSCL sets it); not part of the file.
    /// </summary>
    [XmlIgnore]
    public Cymemex.Common.ICFDataManager.Models.IED IEDICF { get; set; }

    public bool ShouldSerializeLine()
    {
        return Version2 && Line != null;
    }

    public bool ShouldSerializeProcess()
    {
        return Version2r2 && Process != null;
    }

    public bool ShouldSerializerelease()
    {
        return Version2r2 && release > 0;
    }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tHeader
{
    /// <summary>
    /// Text and History, kept as read.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] Any { get; set; }

    [XmlAttribute]
    public string version { get; set; }

    [XmlAttribute]
    public string toolID { get; set; }

    /// <summary>
    /// id, revision, nameStructure: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// Base of every SCL element that may carry Text, Private and attributes of other
/// namespaces. Text, and child elements no member maps, are kept in Any and written back
/// first, where Text stands; the derived classes map the schema's other elements in order.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tBaseElement
{
    [XmlAnyElement]
    public XmlElement[] Any { get; set; }

    [XmlElement("Private")]
    public tPrivate[] Private { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// Base of the SCL elements with a description; tNaming and tIDNaming add name or id to it.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tUnNaming : tBaseElement
{
    [XmlAttribute]
    public string desc { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tNaming : tUnNaming
{
    [XmlAttribute]
    public string name { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tIDNaming : tUnNaming
{
    [XmlAttribute]
    public string id { get; set; }
}

/// <summary>
/// A Private element: its content (text and elements of any namespace) is kept in Any.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tPrivate
{
    [XmlText]
    [XmlAnyElement]
    public XmlNode[] Any { get; set; }

    [XmlAttribute]
    public string type { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}
