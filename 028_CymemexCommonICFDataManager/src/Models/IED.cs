/*
 * Root model of one device configuration. XML attributes describe the model, and child elements
 * hold the header, instances, interfaces, features, resources, references, preferences, HMI,
 * logic, settings and other sections, plus an embedded SCL document in the IEC 61850 SCL
 * namespace. Assigning that SCL, whether through deserialization or RelatedSCL, links it back to
 * this IED. The DataUnit child list, a map from logical-node class keys to lnType, and the
 * EnumValuesToCID flag read from a Features attribute are computed on first read and cached. The
 * nested IEDHeader extends Header with revision, version and checksum data.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class IED: DataUnit
        {
        #region Public fields
        /// <summary>
        /// Runtime-only flag; XmlIgnore keeps it out of the serialized document.
        /// </summary>
        [XmlIgnore]
        public bool IsNewConfig;
        #endregion

        #region Private fields
        private SCL _relatedSCL;
        private String _cymemexNamespacePrefixSCL;
        /// <summary>
        /// Static, so every IED instance shares this one lock when building its lookup map.
        /// </summary>
        static readonly object lnClassLnTypeDiccoLock = new object();
        /// <summary>
        /// Per-instance cache filled by LnClassLnTypeDicco and never cleared in this class, so
        /// assigning a new RelatedSCL does not rebuild it.
        /// </summary>
        Dictionary<String, string> lnClassLnTypeDicco;
        /// <summary>
        /// Null means not yet computed; EnumValuesToCID fills it on first read.
        /// </summary>
        private bool? _enumValuesToCID;
        #endregion
  
        #region Properties
        #region SD
        [XmlAttribute("modeltype")]
        public string ModelType { get; set; }
        [XmlAttribute("configName")]
        public String ConfigName { get; set; }
        [XmlAttribute("configVersion")]
        public String ConfigVersion { get; set; }
        [XmlAttribute("manufacturer")]
        public string Manufacturer { get; set; }
        [XmlAttribute("IEDType")]
        public String IEDType { get; set; }
        [XmlAttribute("modelFamily")]
        public String ModelFamily { get; set; }
        [XmlAttribute("template")]
        public String Template { get; set; }
        [XmlElement("Header")]
        public IEDHeader Header { get; set; }
        [XmlElement("Instances")]
        public Instances Instances { get; set; }
        [XmlElement("PhyInterfaces")]
        public PhyInterfaces PhyInterfaces { get; set; }
        [XmlElement("Features")]
        public Features Features { get; set; }
        [XmlElement("HierarchyGridFeatures")]
        public HierarchyGridFeatures HGridFeatures { get; set; }
        [XmlElement("Resources")]
        public Resources Resources { get; set; }
        [XmlElement("References")]
        public References References { get; set; }
        [XmlElement("DevicePreferences")]
        public DevicePreferences DevicePreferences { get; set; }
        [XmlElement("HMI")]
        public HMI HMI { get; set; }
        [XmlElement("VirtualIEDs")]
        public VirtualIEDs VirtualIEDs { get; set; }
        [XmlElement("EditComsDef")]
        public EditComsDef EditComsDef { get; set; }
        [XmlElement("ProgrammableLogic")]
        public ProgrammableLogic ProgrammableLogic { get; set; }
        [XmlElement("ProtectionSettings")]
        public ProtectionSettings ProtectionSettings { get; set; }
        [XmlElement("IEC61850Config")]
        public IEC61850Config IEC61850Config { get; set; }
        [XmlElement("SoE_FR")]
        public SoE_FR SoE_FR { get; set; }
		#endregion
        /// <summary>
        /// Falls back to "cymemex" whenever the stored prefix is null or empty, so setting it to an
        /// empty string restores the default.
        /// </summary>
        [XmlIgnore]
        public String CymemexNamespacePrefixSCL
          {
            get
              {
              if (string.IsNullOrEmpty(_cymemexNamespacePrefixSCL))
                  {
                  _cymemexNamespacePrefixSCL = "cymemex";
                  }
              return (_cymemexNamespacePrefixSCL);
              }
            set
              {
                _cymemexNamespacePrefixSCL = value;
              }
          }
        [XmlIgnore]
        public SCL RelatedSCL
          {
            get
              {
              return (_relatedSCL);
              }
            set
              {
                // Setting a non-null SCL also points its IEDICF back at this IED. Setting null
                // only clears the field here and leaves the previous SCL's IEDICF untouched.
                _relatedSCL = value;
                if (value !=  null) 
                  {
                    _relatedSCL.IEDICF = this;
                  }
              }
          }

        /// <summary>
        /// Runtime map from string keys to setting formats; it is not serialized and not
        /// initialized in this class.
        /// </summary>
        [XmlIgnore]
        public Dictionary <String, Setting.SettingFormatDM> fileSetSettingsDicco {get; set;}


        #region Xmles
        /// <summary>
        /// The XML SCL element is routed through RelatedSCL, so deserialization sets the same field
        /// and the same back-reference.
        /// </summary>
        [XmlElement("SCL", Type=typeof(SCL), Namespace= "http://www.iec.ch/61850/2003/SCL")]
        public SCL SCL
            {
                get
                {
                    // Each read refreshes SCL.Version2 and SCL.Version2r2 from the related SCL's
                    // version checks before returning it.
                    SCL.Version2 = _relatedSCL.IsVersion2();
                    SCL.Version2r2 = _relatedSCL.IsVersion2r2();
                    return (_relatedSCL);
                }
                set
                {
                    RelatedSCL = value;
                }
            }
        #endregion
        [XmlIgnore]
        public SCLNavigator SCLNav
            {
            get
                {
                // Creates a new navigator over the current RelatedSCL on every read; nothing is
                // cached.
                return (new SCLNavigator(
                    this.RelatedSCL));
                }
            }
        #region Computed Structures
        [XmlIgnore]
        public Dictionary<String, string> LnClassLnTypeDicco
            {
            get
                {
                // Building happens inside the shared lock, so a concurrent first read on any IED
                // waits until the map is complete instead of starting a second one.
                lock (lnClassLnTypeDiccoLock)
                    {
                    if (lnClassLnTypeDicco == null)
                        {
                        // Without an SCL this returns null and caches nothing, so a read after
                        // RelatedSCL is set still builds the map.
                        if (RelatedSCL == null) { return null; }
                        lnClassLnTypeDicco = new Dictionary<string, string>();
                        string lnClassKey = string.Empty;

                        // Walks every logical device of every IED in the SCL. An LN0 key is its
                        // trimmed lnClass, and any other LN key is trimmed prefix plus trimmed
                        // lnClass, so prefix " PT" and lnClass "OC " give "PTOC".
                        foreach (tIED tIED_ in RelatedSCL.IED)
                            {
                            foreach (tLDevice tLD in tIED_.GetAllLDevices())
                                {
                                if (tLD.LN0 != null)
                                    {
                                    lnClassKey = (tLD.LN0.lnClass).Trim();
                                    // Calls the property, not the field. The lock is re-entrant
                                    // for the same thread and the field is already set, so this
                                    // returns the map being filled. AddUnique decides what happens
                                    // when two logical nodes share a key.
                                    LnClassLnTypeDicco.AddUnique(lnClassKey, tLD.LN0.lnType);
                                    }
                                if (tLD.LN != null)
                                    {
                                    foreach (tLN  tLLNN in tLD.LN)
                                        {
                                        // A null or empty prefix uses lnClass alone, so prefixed
                                        // and unprefixed nodes of the same class get different
                                        // keys.
                                        if (string.IsNullOrEmpty(tLLNN.prefix)) { lnClassKey = (tLLNN.lnClass).Trim();  }
                                        else { lnClassKey = (tLLNN.prefix).Trim() + (tLLNN.lnClass).Trim(); }
                                        LnClassLnTypeDicco.AddUnique(lnClassKey, tLLNN.lnType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return (lnClassLnTypeDicco);
                }
        
                
            }
        #endregion
        #region Get All Children
        [XmlIgnore]
        // is the list of all the property elements
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                // Built once in a fixed order from Header through SoE_FR, starting from a null
                // sequence passed to ConcatSingle. EditComsDef and SCL are not part of the list.
                // VirtualIEDs is appended last, and only when present.
                if (this.children == null)
                    {
                    IEnumerable<DataUnit> baseList = null;
                    this.children = new ObservableCollection<DataUnit>(
                        baseList
                            .ConcatSingle(this.Header)
                            .ConcatSingle(this.Instances)
                            .ConcatSingle(this.PhyInterfaces)
                            .ConcatSingle(this.Features)
                            .ConcatSingle(this.HGridFeatures)
                            .ConcatSingle(this.Resources)
                            .ConcatSingle(this.References)
                            .ConcatSingle(this.HMI)
                            .ConcatSingle(this.ProgrammableLogic)
                            .ConcatSingle(this.ProtectionSettings)
                            .ConcatSingle(this.IEC61850Config)
                            .ConcatSingle(this.DevicePreferences)
                            .ConcatSingle(this.SoE_FR)
                            );
                    if (this.VirtualIEDs != null)
                        {    
                        this.children.Add(this.VirtualIEDs); 
                        }
                    }
                return children;
                }
            }
        #endregion
        [XmlIgnore]
        public bool? EnumValuesToCID
          {
              get
              {
              // Resolved once through DataOperators.GetReferencedElement with the Features path
              // shown. Only an Attrib whose _value is exactly "value" gives true. Any other
              // element, a missing one or a different value gives false, so after the first read
              // this is never null.
              if (_enumValuesToCID == null) 
                  {
                  DataUnit du = DataOperators.GetReferencedElement(
                      "%$.Features.61850Limits.EnumValToCID%",
                      this, false, true);

                  if (du is Attrib attrib)
                      {
                      this._enumValuesToCID = ((attrib._value) == "value");
                      }
                  else
                      {
                      this._enumValuesToCID = false;
                      }
                  }
              return (_enumValuesToCID);
              }
          }

        #endregion

        /// <summary>
        /// Device header that adds name-structure, revision, version and compatible-checksum
        /// attributes, free text, and supported export and import format lists to Header's Info and
        /// History.
        /// </summary>
        [Serializable]
        public class IEDHeader : Header
            {
            [XmlAttribute("nameStructure")]
            public String NameStructure { get; set; }
            [XmlAttribute("revision")]
            public string Revision { get; set; }
            [XmlAttribute("version")]
            public string Version
                {
                get;
                set;
                }
            [XmlAttribute("compatibleChecksums")]
            public string CompatibleChecksums
                {
                get;
                set;
                }
            [XmlElement("Text")]
            public String Text { get; set; }
            [XmlElement("SupportedExportFormats")]
            public _SupportedExportFormats SupportedExportFormats { get; set; }
            [XmlElement("SupportedImportFormats")]
            public _SupportedExportFormats SupportedImportFormats { get; set; }

            /// <summary>
            /// ChecksumConfDPF and VersionConfDPF are runtime-only; XmlIgnore keeps them out of the
            /// XML.
            /// </summary>
            [XmlIgnore]
            public ushort ChecksumConfDPF { get; set; }

            [XmlIgnore]
            public String VersionConfDPF { get; set; }
            }
    }
    }
