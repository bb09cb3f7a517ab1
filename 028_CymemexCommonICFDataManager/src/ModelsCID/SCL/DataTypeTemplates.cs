using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDataTypeTemplates
{
    [XmlElement("LNodeType")]
    public tLNodeType[] LNodeType { get; set; }

    [XmlElement("DOType")]
    public tDOType[] DOType { get; set; }

    [XmlElement("DAType")]
    public tDAType[] DAType { get; set; }

    [XmlElement("EnumType")]
    public tEnumType[] EnumType { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLNodeType : tIDNaming
{
    [XmlElement("DO")]
    public tDO[] DO { get; set; }

    [XmlAttribute]
    public string lnClass { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDO : tUnNaming
{
    /// <summary>
    /// While set, the non-standard "mop" attribute (the DO's presence condition, M/O/C/E...)
    /// of the files being read is loaded into mop; otherwise it is ignored. mop is never
    /// written back, so saved files stay schema-valid.
    /// </summary>
    public static bool boolDeserializeMOP { get; set; }

    [XmlAttribute]
    public string name { get; set; }

    [XmlAttribute]
    public string type { get; set; }

    /// <summary>
    /// "true"/"false" as in the file; null when absent.
    /// </summary>
    [XmlAttribute]
    public string transient { get; set; }

    [XmlIgnore]
    public string mop { get; set; }

    [XmlAttribute("mop")]
    public string mopInFile
    {
        get { return null; }
        set
        {
            if (boolDeserializeMOP)
            {
                mop = value;
            }
        }
    }
}

/// <summary>
/// A DO type: its SDO and DA children in file order.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDOType : tIDNaming
{
    [XmlElement("SDO", typeof(tSDO))]
    [XmlElement("DA", typeof(tDA))]
    public tUnNaming[] Items { get; set; }

    [XmlAttribute]
    public string cdc { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSDO : tUnNaming
{
    [XmlAttribute]
    public string name { get; set; }

    [XmlAttribute]
    public string type { get; set; }
}

/// <summary>
/// What DA and BDA share. valKind and valImport are kept as text and not written when null.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tAbstractDataAttribute : tUnNaming
{
    [XmlElement("Val")]
    public tVal[] Val { get; set; }

    [XmlAttribute]
    public string name { get; set; }

    [XmlAttribute]
    public string bType { get; set; }

    [XmlAttribute]
    public string valKind { get; set; }

    [XmlAttribute]
    public string type { get; set; }

    [XmlAttribute]
    public string valImport { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDA : tAbstractDataAttribute
{
    [XmlElement("ProtNs")]
    public tProtNs[] ProtNs { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dchg { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool qchg { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dupd { get; set; }

    [XmlAttribute]
    public tFCEnum fc { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tBDA : tAbstractDataAttribute
{
}

/// <summary>
/// A protocol namespace of a DA or DA type, e.g. "IEC 61850-7-3:2007B".
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tProtNs
{
    [XmlText]
    public string Value { get; set; }

    /// <summary>
    /// type: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDAType : tIDNaming
{
    [XmlElement("BDA")]
    public tBDA[] BDA { get; set; }

    [XmlElement("ProtNs")]
    public tProtNs[] ProtNs { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tEnumType : tIDNaming
{
    [XmlElement("EnumVal")]
    public tEnumVal[] EnumVal { get; set; }
}

/// <summary>
/// One literal of an enumeration: ord is its number, kept as text.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tEnumVal
{
    [XmlAttribute]
    public string ord { get; set; }

    [XmlText]
    public string Value { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}
