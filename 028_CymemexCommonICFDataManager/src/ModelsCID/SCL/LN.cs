using System.Linq;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// What LN0 and the other logical nodes share. The *RevUpdate flags mark a pending change of
/// the NamPlt configRev, paramRev and valRev; UpdateRevisions applies and clears them.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tAnyLN : tUnNaming
{
    [XmlElement("DataSet")]
    public tDataSet[] DataSet { get; set; }

    [XmlElement("ReportControl")]
    public tReportControl[] ReportControl { get; set; }

    [XmlElement("LogControl")]
    public tLogControl[] LogControl { get; set; }

    [XmlElement("DOI")]
    public tDOI[] DOI { get; set; }

    public tInputs Inputs { get; set; }

    /// <summary>
    /// Ed2: the logs of this logical node.
    /// </summary>
    [XmlElement("Log")]
    public tLog[] Log { get; set; }

    [XmlAttribute]
    public string lnType { get; set; }

    /// <summary>
    /// Not written for LN0, which has no prefix.
    /// </summary>
    [XmlAttribute]
    public string prefix { get; set; }

    [XmlAttribute]
    public string lnClass { get; set; }

    [XmlAttribute]
    public string inst { get; set; }

    [XmlIgnore]
    public bool ConfigRevUpdate { get; set; }

    [XmlIgnore]
    public bool ParamRevUpdate { get; set; }

    [XmlIgnore]
    public bool ValRevUpdate { get; set; }
}

/// <summary>
/// LLN0 of a logical device: class "LLN0", empty inst, and the device's GOOSE, sampled value
/// and setting group control blocks.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLN0 : tAnyLN
{
    public tLN0()
    {
        lnClass = "LLN0";
        inst = "";
    }

    [XmlElement("GSEControl")]
    public tGSEControl[] GSEControl { get; set; }

    [XmlElement("SampledValueControl")]
    public tSampledValueControl[] SampledValueControl { get; set; }

    public tSettingControl SettingControl { get; set; }
}

/// <summary>
/// The LN0 element of a logical device (the schema declares it as an element of its own type,
/// derived from tLN0).
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class LN0 : tLN0
{
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLN : tAnyLN
{
}

/// <summary>
/// An instantiated data object: its SDI and DAI children in file order. tSDI derives from it,
/// so code walking DOIs and SDIs treats both alike.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDOI : tUnNaming
{
    [XmlElement("SDI", typeof(tSDI))]
    [XmlElement("DAI", typeof(tDAI))]
    public tUnNaming[] Items { get; set; }

    [XmlAttribute]
    public string name { get; set; }

    /// <summary>
    /// The SDI children; null when there are no children at all.
    /// </summary>
    [XmlIgnore]
    public tSDI[] SDI
    {
        get { return Items?.OfType<tSDI>().ToArray(); }
    }

    /// <summary>
    /// The DAI children; null when there are no children at all.
    /// </summary>
    [XmlIgnore]
    public tDAI[] DAI
    {
        get { return Items?.OfType<tDAI>().ToArray(); }
    }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSDI : tDOI
{
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDAI : tUnNaming
{
    [XmlElement("Val")]
    public tVal[] Val { get; set; }

    [XmlAttribute]
    public string name { get; set; }

    /// <summary>
    /// "Spec", "Conf", "RO" or "Set"; not written when null (the schema default is "Set").
    /// </summary>
    [XmlAttribute]
    public string valKind { get; set; }
}

/// <summary>
/// A value; sGroup gives the setting group it belongs to, when sGroupSpecified.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tVal
{
    [XmlAttribute]
    public uint sGroup { get; set; }

    [XmlIgnore]
    public bool sGroupSpecified { get; set; }

    [XmlText]
    public string Value { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDataSet : tNaming
{
    [XmlElement("FCDA")]
    public tFCDA[] FCDA { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tFCDA
{
    [XmlAttribute]
    public string ldInst { get; set; }

    [XmlAttribute]
    public string prefix { get; set; }

    [XmlAttribute]
    public string lnClass { get; set; }

    [XmlAttribute]
    public string lnInst { get; set; }

    [XmlAttribute]
    public string doName { get; set; }

    [XmlAttribute]
    public string daName { get; set; }

    [XmlAttribute]
    public tFCEnum fc { get; set; }

    /// <summary>
    /// ix: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// Functional constraints.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tFCEnum
{
    ST,
    MX,
    CO,
    SP,
    SG,
    SE,
    SV,
    CF,
    DC,
    EX,
    SR,
    BL,
    OR,
    MS
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tInputs : tUnNaming
{
    [XmlElement("ExtRef")]
    public tExtRef[] ExtRef { get; set; }
}

/// <summary>
/// An input: the external data it binds (iedName ... daName), the control block it comes
/// through (src*), the internal address it feeds (intAddr) and, in Ed2, the later-binding
/// hints (pServT, pLN, pDO, pDA).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tExtRef : tUnNaming
{
    [XmlAttribute]
    public string iedName { get; set; }

    [XmlAttribute]
    public string ldInst { get; set; }

    [XmlAttribute]
    public string prefix { get; set; }

    [XmlAttribute]
    public string lnClass { get; set; }

    [XmlAttribute]
    public string lnInst { get; set; }

    [XmlAttribute]
    public string doName { get; set; }

    [XmlAttribute]
    public string daName { get; set; }

    [XmlAttribute]
    public string intAddr { get; set; }

    [XmlAttribute]
    public tServiceType serviceType { get; set; }

    [XmlIgnore]
    public bool serviceTypeSpecified { get; set; }

    [XmlAttribute]
    public string srcLDInst { get; set; }

    [XmlAttribute]
    public string srcLNClass { get; set; }

    [XmlAttribute]
    public string srcCBName { get; set; }

    [XmlAttribute]
    public tServiceType pServT { get; set; }

    [XmlIgnore]
    public bool pServTSpecified { get; set; }

    [XmlAttribute]
    public string pLN { get; set; }

    [XmlAttribute]
    public string pDO { get; set; }

    [XmlAttribute]
    public string pDA { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tServiceType
{
    Poll,
    Report,
    GOOSE,
    SMV
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLog : tUnNaming
{
    [XmlAttribute]
    public string name { get; set; }
}
