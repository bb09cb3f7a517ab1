/*
 * Models the SCL control blocks (report, log, GOOSE, sampled value and setting group) for
 * XmlSerializer. The serializer reads and writes the plain attribute properties such as name,
 * datSet, smvID, confRev and the option flags, so loading a file never sets ConfRevUpdate. Editing
 * code goes through the XmlIgnore wrappers Name, DatSet and SmvID, which raise the flag only on a
 * real change. Where a constructor sets a non-default value, the DefaultValue attribute carries
 * the same value: a missing attribute reads back as that value, and that value is not written.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// A control block bound to a data set. ConfRevUpdate marks a pending change of its confRev,
/// which UpdateRevisions applies and clears; Name and DatSet change the block and mark it.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tControl : tNaming
{
    /// <summary>
    /// Assigning datSet directly, as the serializer and the three-argument constructor do, leaves
    /// ConfRevUpdate unchanged; use DatSet for edits that must bump confRev.
    /// </summary>
    [XmlAttribute]
    public string datSet { get; set; }

    /// <summary>
    /// XmlIgnore means it is never saved, so it is false on every new or freshly loaded block until
    /// a setter here raises it.
    /// </summary>
    [XmlIgnore]
    public bool ConfRevUpdate { get; set; }

    [XmlIgnore]
    public string Name
    {
        get { return name; }
        set
        {
            // Ordinal string comparison: assigning the current value again leaves the flag as it
            // is, while a change to or from null counts as a change.
            if (name != value)
            {
                name = value;
                ConfRevUpdate = true;
            }
        }
    }

    [XmlIgnore]
    public string DatSet
    {
        get { return datSet; }
        set
        {
            if (datSet != value)
            {
                datSet = value;
                ConfRevUpdate = true;
            }
        }
    }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tControlWithTriggerOpt : tControl
{
    public tTrgOps TrgOps { get; set; }

    /// <summary>
    /// With DefaultValue 0 the serializer omits intgPd when it is 0, and a file without it reads as
    /// 0.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(typeof(uint), "0")]
    public uint intgPd { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tTrgOps
{
    public tTrgOps()
    {
        // gi starts true to match its DefaultValue(true), so a TrgOps element with no gi attribute
        // reads back as true and only gi="false" is ever written.
        gi = true;
    }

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
    [DefaultValue(false)]
    public bool period { get; set; }

    [XmlAttribute]
    [DefaultValue(true)]
    public bool gi { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tReportControl : tControlWithTriggerOpt
{
    public tReportControl()
    {
        // A new block always carries an OptFields element, and when reading, the file's OptFields
        // replaces this one. RptEnabled stays null, so no RptEnabled element is written until one
        // is set.
        OptFields = new tReportControlOptFields();
    }

    /// <summary>
    /// A new report control block named Name, bound to the data set DataSet.
    /// </summary>
    public tReportControl(string Name, string DataSet, string rptID) : this()
    {
        // Writes the raw fields rather than Name and DatSet, so a newly built block starts with
        // ConfRevUpdate false and confRev 0.
        name = Name;
        datSet = DataSet;
        this.rptID = rptID;
    }

    public tReportControlOptFields OptFields { get; set; }

    public tRptEnabled RptEnabled { get; set; }

    [XmlAttribute]
    public string rptID { get; set; }

    /// <summary>
    /// No DefaultValue, so confRev is always written, 0 included.
    /// </summary>
    [XmlAttribute]
    public uint confRev { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool buffered { get; set; }

    [XmlAttribute]
    [DefaultValue(typeof(uint), "0")]
    public uint bufTime { get; set; }
}

[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tReportControlOptFields
{
    public tReportControlOptFields()
    {
        // bufOvfl starts true to match DefaultValue(true); the other option flags start false.
        bufOvfl = true;
    }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool seqNum { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool timeStamp { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dataSet { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool reasonCode { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dataRef { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool entryID { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool configRef { get; set; }

    [XmlAttribute]
    [DefaultValue(true)]
    public bool bufOvfl { get; set; }
}

/// <summary>
/// How many clients may use the report (max) and which ones are preconfigured.
/// </summary>
[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tRptEnabled : tUnNaming
{
    public tRptEnabled()
    {
        // max starts at 1 to match DefaultValue "1", so a missing max reads as 1 and a max of 1 is
        // not written.
        max = 1;
    }

    [XmlElement("ClientLN")]
    public tClientLN[] ClientLN { get; set; }

    [XmlAttribute]
    [DefaultValue(typeof(uint), "1")]
    public uint max { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tClientLN : tBaseElement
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
    public string apRef { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tLogControl : tControlWithTriggerOpt
{
    public tLogControl()
    {
        // Same pairing as gi: reasonCode reads as true when absent and is written only when false.
        reasonCode = true;
    }

    [XmlAttribute]
    public string logName { get; set; }

    [XmlAttribute]
    [DefaultValue(true)]
    public bool reasonCode { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public abstract partial class tControlWithIEDName : tControl
{
    /// <summary>
    /// The subscribers' IEDName elements, kept as read.
    /// </summary>
    [XmlAnyElement("IEDName", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement[] IEDName { get; set; }

    [XmlAttribute]
    public uint confRev { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tGSEControl : tControlWithIEDName
{
    /// <summary>
    /// Ed2.1, kept as read.
    /// </summary>
    [XmlAnyElement("Protocol", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement Protocol { get; set; }

    [XmlAttribute]
    public string appID { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSampledValueControl : tControlWithIEDName
{
    public tSampledValueControl()
    {
        // SmvOpts always exists on a new block, so its element is written even when every flag is
        // at its default.
        SmvOpts = new tSampledValueControlSmvOpts();
    }

    public tSampledValueControlSmvOpts SmvOpts { get; set; }

    [XmlAnyElement("Protocol", Namespace = "http://www.iec.ch/61850/2003/SCL")]
    public XmlElement Protocol { get; set; }

    [XmlAttribute]
    public string smvID { get; set; }

    /// <summary>
    /// smpRate and nofASDU have no DefaultValue, so both are always written and read as 0 when
    /// missing.
    /// </summary>
    [XmlAttribute]
    public uint smpRate { get; set; }

    [XmlAttribute]
    public uint nofASDU { get; set; }

    /// <summary>
    /// Changes smvID and marks the block for a confRev update.
    /// </summary>
    [XmlIgnore]
    public string SmvID
    {
        get { return smvID; }
        set
        {
            // Same change test as Name: only a different smvID raises ConfRevUpdate.
            if (smvID != value)
            {
                smvID = value;
                ConfRevUpdate = true;
            }
        }
    }
}

[XmlType(AnonymousType = true, Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSampledValueControlSmvOpts
{
    [XmlAttribute]
    [DefaultValue(false)]
    public bool refreshTime { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool sampleRate { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dataSet { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool security { get; set; }

    [XmlAttribute]
    [DefaultValue(false)]
    public bool dataRef { get; set; }

    [XmlAttribute]
    public bool sampleSynchronized { get; set; }

    /// <summary>
    /// sampleSynchronized is written only while this is true. When reading, the serializer sets it
    /// true if the attribute is present, so a missing attribute stays missing on save.
    /// </summary>
    [XmlIgnore]
    public bool sampleSynchronizedSpecified { get; set; }

    /// <summary>
    /// Ed2.1.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool timestamp { get; set; }

    /// <summary>
    /// Ed2.1.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(false)]
    public bool synchSourceId { get; set; }
}

[XmlType(Namespace = "http://www.iec.ch/61850/2003/SCL")]
public partial class tSettingControl : tUnNaming
{
    public tSettingControl()
    {
        // actSG starts at 1 to match DefaultValue "1".
        actSG = 1;
    }

    [XmlAttribute]
    public uint numOfSGs { get; set; }

    [XmlAttribute]
    [DefaultValue(typeof(uint), "1")]
    public uint actSG { get; set; }

    /// <summary>
    /// Ed2: reservation time of the edit buffer, in seconds, as text.
    /// </summary>
    [XmlAttribute]
    public string resvTms { get; set; }
}
