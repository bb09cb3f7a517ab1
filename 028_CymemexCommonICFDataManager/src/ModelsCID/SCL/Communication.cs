using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tCommunication : tUnNaming
{
    [XmlElement("SubNetwork")]
    public List<tSubNetwork> SubNetwork { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSubNetwork : tNaming
{
    [XmlAnyElement("BitRate", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement BitRate { get; set; }

    [XmlElement("ConnectedAP")]
    public tConnectedAP[] ConnectedAP { get; set; }

    /// <summary>
    /// Protocol type of the subnetwork, e.g. "8-MMS".
    /// </summary>
    [XmlAttribute]
    public string type { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tConnectedAP : tUnNaming
{
    [XmlArrayItem("P", IsNullable = false)]
    public tP[] Address { get; set; }

    [XmlElement("GSE")]
    public tGSE[] GSE { get; set; }

    [XmlElement("SMV")]
    public tSMV[] SMV { get; set; }

    [XmlElement("PhysConn")]
    public tPhysConn[] PhysConn { get; set; }

    [XmlAttribute]
    public string iedName { get; set; }

    [XmlAttribute]
    public string apName { get; set; }

    /// <summary>
    /// Ed2.1 redundancy protocol of the access point; written only when redProtSpecified.
    /// </summary>
    [XmlAttribute]
    public tRedProtEnum redProt { get; set; }

    [XmlIgnore]
    public bool redProtSpecified { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public enum tRedProtEnum
{
    [XmlEnum("none")]
    None,
    hsr,
    prp,
    rstp
}

/// <summary>
/// One address parameter, e.g. type "IP" or "MAC-Address", with its value as text.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tP
{
    [XmlAttribute]
    public string type { get; set; }

    [XmlText]
    public string Value { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tP_MACAddress : tP
{
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tP_APPID : tP
{
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tPhysConn : tUnNaming
{
    [XmlElement("P")]
    public tP_PhysConn[] P { get; set; }

    [XmlAttribute]
    public string type { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tP_PhysConn
{
    [XmlAttribute]
    public string type { get; set; }

    [XmlText]
    public string Value { get; set; }
}

/// <summary>
/// Address of a GOOSE (GSE) or sampled value (SMV) control block on a connected access
/// point, found by ldInst and cbName.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tControlBlock : tUnNaming
{
    [XmlArrayItem("P", IsNullable = false)]
    public tP[] Address { get; set; }

    [XmlAttribute]
    public string ldInst { get; set; }

    [XmlAttribute]
    public string cbName { get; set; }

    /// <summary>
    /// The four address parameters every GSE and SMV entry carries, in schema order.
    /// </summary>
    protected static tP[] NewAddress(string mac, string appId)
    {
        return new tP[]
        {
            new tP { type = "VLAN-ID", Value = "000" },
            new tP { type = "VLAN-PRIORITY", Value = "4" },
            new tP { type = "MAC-Address", Value = mac },
            new tP { type = "APPID", Value = appId }
        };
    }
}

/// <summary>
/// A new GSE entry starts with a GOOSE multicast address; a file that holds one overwrites it
/// on load. MinTime and MaxTime stay as read (null when the file has none).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tGSE : tControlBlock
{
    public tGSE()
    {
        Address = NewAddress("01-0C-CD-01-00-00", "0000");
    }

    public tDurationInMilliSec MinTime { get; set; }

    public tDurationInMilliSec MaxTime { get; set; }
}

/// <summary>
/// A new SMV entry starts with a sampled value multicast address (IEC 61850-9-2 ranges).
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSMV : tControlBlock
{
    public tSMV()
    {
        Address = NewAddress("01-0C-CD-04-00-00", "4000");
    }
}

/// <summary>
/// A time in milliseconds (unit "s", multiplier "m").
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tDurationInMilliSec
{
    [XmlText]
    public decimal Value { get; set; }

    /// <summary>
    /// unit and multiplier: kept as read.
    /// </summary>
    [XmlAnyAttribute]
    public XmlAttribute[] AnyAttr { get; set; }
}
