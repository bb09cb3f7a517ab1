/*
 * Models the IED part of an SCL file for XmlSerializer. An IED holds its services and access
 * points; an access point holds servers (or, as a client, logical nodes), and each server holds
 * its logical devices with their LN0 and LN children. The services and settings the tool reads are
 * typed properties. Several elements and attributes it does not read are held in XmlElement or
 * XmlAttribute members and written back unchanged. Constructors set each settings attribute to the
 * value of its DefaultValue, so a missing attribute reads as that value and that value is not
 * written.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tIED : tNaming
{
    public tServices Services { get; set; }

    [XmlElement("AccessPoint")]
    public tAccessPoint[] AccessPoint { get; set; }

    /// <summary>
    /// Only KDC elements are caught here; the serializer skips other unknown children of an IED.
    /// </summary>
    [XmlAnyElement("KDC", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] KDC { get; set; }

    [XmlAttribute]
    public string type { get; set; }

    [XmlAttribute]
    public string manufacturer { get; set; }
}

/// <summary>
/// The services an IED or access point offers. Services the tool does not read are kept as
/// read in Any (the schema allows them in any order).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServices
{
    /// <summary>
    /// Each typed service is null when absent and is then not written.
    /// </summary>
    public tServiceWithMaxAndMaxAttributes ConfDataSet { get; set; }

    public tServiceConfReportControl ConfReportControl { get; set; }

    public tServiceWithMax ConfLogControl { get; set; }

    public tReportSettings ReportSettings { get; set; }

    public tLogSettings LogSettings { get; set; }

    public tGSESettings GSESettings { get; set; }

    public tSMVSettings SMVSettings { get; set; }

    public tServiceWithMax GOOSE { get; set; }

    public tServiceWithMax SMVsc { get; set; }

    public tClientServices ClientServices { get; set; }

    public tSupSubscription SupSubscription { get; set; }

    public tRedProt RedProt { get; set; }

    /// <summary>
    /// Setting group services (SGEdit, ConfSG), kept as read.
    /// </summary>
    [XmlAnyElement("SettingGroups", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement SettingGroups { get; set; }

    /// <summary>
    /// This unnamed XmlAnyElement collects every child not matched by a typed property or by
    /// SettingGroups. XmlSerializer writes members in declaration order, so these come out after
    /// the typed services wherever they stood in the file.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] Any { get; set; }

    /// <summary>
    /// Unknown attributes of Services, kept the same way.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServiceWithMax
{
    /// <summary>
    /// No DefaultValue: max is always written, and is 0 when the file has none.
    /// </summary>
    [XmlAttribute]
    public uint max { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServiceWithMaxAndMaxAttributes : tServiceWithMax
{
    [XmlAttribute]
    public uint maxAttributes { get; set; }

    /// <summary>
    /// maxAttributes is written only while this is true; the serializer sets it when it reads the
    /// attribute.
    /// </summary>
    [XmlIgnore]
    public bool maxAttributesSpecified { get; set; }

    /// <summary>
    /// modify: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServiceConfReportControl : tServiceWithMax
{
    public tServiceConfReportControl()
    {
        // bufMode starts at both to match its DefaultValue, so a missing bufMode reads as both and
        // both is never written.
        bufMode = tServiceConfReportControlBufMode.both;
    }

    [XmlAttribute]
    [DefaultValue(tServiceConfReportControlBufMode.both)]
    public tServiceConfReportControlBufMode bufMode { get; set; }

    /// <summary>
    /// bufConf, maxBuf: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// Member names are the XML values, so renaming one changes what is read and written.
/// </summary>
[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tServiceConfReportControlBufMode
{
    unbuffered,
    buffered,
    both
}

/// <summary>
/// Who may set a control block attribute: online (Dyn), only by configuration (Conf) or
/// nobody (Fix).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tServiceSettingsEnum
{
    Dyn,
    Conf,
    Fix
}

/// <summary>
/// For attributes that cannot be set online, so only Conf or Fix.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tServiceSettingsNoDynEnum
{
    Conf,
    Fix
}

/// <summary>
/// Common part of the control block settings: cbName and datSet default to Fix.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tServiceSettings
{
    /// <summary>
    /// Protected, so only derived settings are built. cbName and datSet start at Fix to match
    /// DefaultValue, so an attribute left out reads as Fix and Fix is not written.
    /// </summary>
    protected tServiceSettings()
    {
        cbName = tServiceSettingsNoDynEnum.Fix;
        datSet = tServiceSettingsEnum.Fix;
    }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsNoDynEnum.Fix)]
    public tServiceSettingsNoDynEnum cbName { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum datSet { get; set; }

    /// <summary>
    /// Child elements of any settings element, kept as read.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] Any { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tReportSettings : tServiceSettings
{
    public tReportSettings()
    {
        // Every report setting starts at Fix, the same as its DefaultValue.
        rptID = tServiceSettingsEnum.Fix;
        optFields = tServiceSettingsEnum.Fix;
        bufTime = tServiceSettingsEnum.Fix;
        trgOps = tServiceSettingsEnum.Fix;
        intgPd = tServiceSettingsEnum.Fix;
    }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum rptID { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum optFields { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum bufTime { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum trgOps { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum intgPd { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLogSettings : tServiceSettings
{
    public tLogSettings()
    {
        // Same Fix pairing for the log settings.
        trgOps = tServiceSettingsEnum.Fix;
        intgPd = tServiceSettingsEnum.Fix;
    }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum trgOps { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum intgPd { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tGSESettings : tServiceSettings
{
    public tGSESettings()
    {
        appID = tServiceSettingsEnum.Fix;
    }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum appID { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSMVSettings : tServiceSettings
{
    public tSMVSettings()
    {
        svID = tServiceSettingsEnum.Fix;
        optFields = tServiceSettingsEnum.Fix;
        smpRate = tServiceSettingsEnum.Fix;
        // nofASDU takes the NoDyn enum, so it can only be Conf or Fix.
        nofASDU = tServiceSettingsNoDynEnum.Fix;
    }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum svID { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum optFields { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsEnum.Fix)]
    public tServiceSettingsEnum smpRate { get; set; }

    [XmlAttribute]
    [DefaultValue(tServiceSettingsNoDynEnum.Fix)]
    public tServiceSettingsNoDynEnum nofASDU { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tClientServices
{
    /// <summary>
    /// Each flag is written only when true; a missing one reads as false.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool bufReport { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool unbufReport { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool sv { get; set; }

    [XmlAnyElement]
    public XmlElement[] Any { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSupSubscription
{
    /// <summary>
    /// maxGo and maxSv have no DefaultValue, so they are always written and are 0 when absent.
    /// </summary>
    [XmlAttribute]
    public uint maxGo { get; set; }

    [XmlAttribute]
    public uint maxSv { get; set; }
}

/// <summary>
/// Ed2.1: the redundancy protocols the IED supports.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tRedProt
{
    /// <summary>
    /// Written only for protocols set true.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool hsr { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool prp { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool rstp { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tAccessPoint : tNaming
{
    /// <summary>
    /// Each server holds the logical devices this access point serves.
    /// </summary>
    [XmlElement("Server")]
    public tServer[] Server { get; set; }

    /// <summary>
    /// Ed2: logical nodes of an access point with no server (a client).
    /// </summary>
    [XmlElement("LN")]
    public List<tLN> LN { get; set; }

    [XmlElement("ServerAt")]
    public tServerAt[] ServerAt { get; set; }

    /// <summary>
    /// Services of this access point, separate from the IED-level Services.
    /// </summary>
    public tServices Services { get; set; }

    /// <summary>
    /// Ed2: GOOSESecurity and SMVSecurity, kept as read.
    /// </summary>
    [XmlAnyElement("GOOSESecurity", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    [XmlAnyElement("SMVSecurity", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] Security { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServer : tUnNaming
{
    public tServerAuthentication Authentication { get; set; }

    /// <summary>
    /// A List, so logical devices can be added or removed in place without rebuilding an array.
    /// </summary>
    [XmlElement("LDevice")]
    public List<tLDevice> LDevice { get; set; }

    /// <summary>
    /// Association elements, kept as read.
    /// </summary>
    [XmlAnyElement("Association", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] Association { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServerAuthentication
{
    /// <summary>
    /// none, password, weak, strong, certificate: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}

/// <summary>
/// Ed2: an access point that reaches the server of another access point (apName).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tServerAt : tUnNaming
{
    [XmlAttribute]
    public string apName { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLDevice : tUnNaming
{
    /// <summary>
    /// The LN0 element of the logical device; null means none is written.
    /// </summary>
    public LN0 LN0 { get; set; }

    /// <summary>
    /// A List like LDevice; it holds the LN elements after LN0.
    /// </summary>
    [XmlElement("LN")]
    public List<tLN> LN { get; set; }

    [XmlAnyElement("AccessControl", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement AccessControl { get; set; }

    /// <summary>
    /// inst names the logical device inside its IED; ldInst attributes, such as those of GSE, SMV
    /// and ClientLN entries, match against it.
    /// </summary>
    [XmlAttribute]
    public string inst { get; set; }

    /// <summary>
    /// Null means no ldName attribute is written.
    /// </summary>
    [XmlAttribute]
    public string ldName { get; set; }
}
