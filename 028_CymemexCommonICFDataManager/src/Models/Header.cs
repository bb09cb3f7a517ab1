/*
 * Serializable header models. Header pairs an Info block with a History list, and
 * _SupportedExportFormats lists _Format entries. Each _Format holds _Action entries with _Par
 * parameters, plus nested formats. Each DataUnit here builds its child list once on first read and
 * caches it in the inherited children field, so later edits to the underlying collections are not
 * reflected. _Format turns its raw standalone and iedConfMode attributes into a defaulted string
 * and a string array.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;



namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class Header : DataUnit
        {

        #region Properties
        [XmlElement("Info")]
        public Features Info { get; set; }

        [XmlElement("History")]
        public ObservableCollection<ResourceGroup> History { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                // History entries come first and Info is appended last, even when Info is null.
                if (this.children == null)
                    {
                    this.children = new ObservableCollection<DataUnit>(this.History.Cast<DataUnit>());
                    this.children.Add(this.Info);
                    }
                return children;
                }
            }
        #endregion
        }


    /// <summary>
    /// Also used as the type of the import format list in IED.IEDHeader.
    /// </summary>
    [Serializable]
    public class _SupportedExportFormats : DataUnit
        {
        public _SupportedExportFormats()
            {
            this.Formats = new ObservableCollection<_Format>();
            }

        #region Properties
        [XmlElement("Format")]
        public ObservableCollection<_Format> Formats { get; set; }
        #endregion

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                if (children == null)
                {
                    children = new ObservableCollection<DataUnit>(Formats.Cast<DataUnit>());
                }
                return children;
            }
        }
        }

    [Serializable]
    public class _Format : DataUnit
        {
        #region fields
        /// <summary>
        /// Raw attribute text; read it through StandAlone, which supplies the default.
        /// </summary>
        [XmlAttribute("standalone")]
        public string _standalone;    
        #endregion
        public _Format()
            {
            this.Actions = new ObservableCollection<_Action>();
            this.Formats = new ObservableCollection<_Format>();
            }

        [XmlAttribute("template")]
        public string Template { get; set; }

        /// <summary>
        /// An absent singleFile attribute leaves this false.
        /// </summary>
        [XmlAttribute("singleFile")]
        public bool SingleFile { get; set; }

        [XmlAttribute("iedConfMode")]
        public string _iedConfigMode { get; set; }

        [XmlIgnore]
        public String[] IedConfigMode
            {
            get
                {
                // Splits on commas without trimming: "a,b" gives ["a","b"] and "a, b" gives ["a","
                // b"]. An empty attribute gives one empty string, and a missing attribute gives an
                // empty array.
                if (_iedConfigMode != null)
                    {
                    return _iedConfigMode.Split(',');
                    }
                else
                    {
                    return new String[]{};
                    }
                }
            }

        [XmlIgnore]
        public String StandAlone
            {
            get
                {
                // A missing standalone attribute reads as "true"; any present value, including
                // "false", is returned as written.
                if (_standalone == null)
                    {
                    return "true";
                    }
                else { return (_standalone); }
                }
            }

        #region Properties
        [XmlElement("action")]
        public ObservableCollection<_Action> Actions { get; set; }

        [XmlElement("Format")]
        public ObservableCollection<_Format> Formats { get; set; }
        #endregion
        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
                {
                    // Only Actions enter the child list; nested Formats are reached through the
                    // Formats property instead.
                    if (children == null)
                    {
                        children = new ObservableCollection<DataUnit>(Actions.Cast<DataUnit>());
                    }
                    return children;
                }
        }
        }

    [Serializable]
    public class _Action : DataUnit
        {
        public _Action()
            {
            this.Pars = new ObservableCollection<_Par>();
            }

        #region Properties
        [XmlElement("par")]
        public ObservableCollection<_Par> Pars { get; set; }
        #endregion

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
            {
            get
                {
                if (children == null)
                    {
                    // Pars are filtered to DataUnit instances before the list is cached.
                    children = new ObservableCollection<DataUnit>(Pars.OfType<DataUnit>());
                    }
                return children;
                }
            }
        }

    /// <summary>
    /// Not a DataUnit: the id attribute names the parameter and Valor carries its element text,
    /// which starts as an empty string.
    /// </summary>
    [Serializable]
    public class _Par
        {
        #region Properties
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlText]
        public String Valor = "";
        #endregion
        }
    }
