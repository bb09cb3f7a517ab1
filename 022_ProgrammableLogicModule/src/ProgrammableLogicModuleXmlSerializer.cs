/*
 * Maps a project XML document to objects for XmlSerializer. The root holds variables and programs.
 * Programs are built from units that carry attributes, a variable group and a source diagram, and
 * variables carry repeated info entries. The unit class routes its name and task attributes
 * through public backing fields, so setting the name through the property cleans it, while
 * deserialization writes the raw text. The opcode record has no XML mapping.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using Cymemex.Common.ICFDataManager.Models;

namespace ProgrammableLogicModule
{
    [XmlRoot(ElementName = "K5project")]
    [Serializable]
    public class K5Project
    {
        [XmlElement(ElementName = "variables")]
        public variables vars;

        [XmlElement(ElementName = "programs")]
        public StratonPrograms programs;
    }

    [Serializable]
    public class VarGroup
    {
        /// <summary>
        /// Without a wrapper element, each list item is written as a repeated "var" child directly
        /// inside the group element.
        /// </summary>
        [XmlElement(ElementName = "var")]
        public List<StratonVar> Vars { get; set; }
    }

    [Serializable]
    public class StratonVar
    {
        [XmlAttribute(AttributeName = "name")]
        public string VarName { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "attr")]
        public string Attr { get; set; }

        [XmlElement(ElementName = "varinfo")]
        public List<Varinfo> VarInfos { get; set; }
    }

    [Serializable]
    public class Varinfo
    {

        [XmlAttribute(AttributeName = "type")]
        public string type { get; set; }

        [XmlAttribute(AttributeName = "data")]
        public string data { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public Varinfo()
        {
        }

        public Varinfo(string varType, string varData)
        {
            type = varType;
            data = varData;
        }
    }
    [Serializable]
    public class Pou
    {
        /// <summary>
        /// The serializer reads and writes this field, not Name, so names loaded from XML skip the
        /// cleanup in the setter below.
        /// </summary>
        [XmlAttribute("name")]
        public string _name;

        [XmlIgnore]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Each run of characters outside ASCII letters and digits becomes one underscore,
                // so "Pump 1-A" becomes "Pump_1_A"; a null value makes Regex.Replace throw.
                _name = System.Text.RegularExpressions.Regex.Replace(value, @"[^a-zA-Z0-9]+", "_");

                int parsedValue;

                // The length check keeps Substring off an empty name. A leading digit gets an
                // underscore in front, so "1st" becomes "_1st".
                if (_name.Length > 0 && int.TryParse(_name.Substring(0,1), out parsedValue))
                {
                    _name = "_" + _name;
                }
            }
        }

        [XmlAttribute("kind")]
        public string Kind { get; set; }

        [XmlAttribute("period")]
        public string Period { get; set; }

        [XmlAttribute("phase")]
        public string Phase { get; set; }

        
        [XmlAttribute("ztask")]
        public string _ztask;

        [XmlIgnore]
        public string Ztask
        {
            get
            {
                // A null field is left out of the XML, so the default "4" only shows through this
                // property.
                if(_ztask != null)
                {
                    return _ztask;
                }
                return "4";
            }
            set
            {
                _ztask = value;
            }
        }

        [XmlAttribute("lge")]
        public string Lge { get; set; }
        
        [XmlAttribute("color")]
        public string Color { get; set; }

        [XmlAttribute("folder")]
        public string Folder { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlElement("vargroup")]
        public VarGroup vargroup{ get; set; }

        [XmlElement("defines")]
        public Defines Defines { get; set; }


        [XmlElement("sourceFBD")]
        public sourceFBD SourceFBD { get; set; }

        [XmlElement("cryptcode")]
        public string Cryptcode { get; set; }

        [XmlElement("srcdic")]
        public string Srcdic { get; set; }

        public Pou()
        {
        }

        /// <summary>
        /// Name goes through the cleaning setter. Ztask is left null here, so it reads as "4".
        /// </summary>
        public Pou(string name)
        {
            Name = name;
            Kind = "program";
            Period = "1";
            Phase = "0";
            Lge = "FBD";
            SourceFBD = new sourceFBD();
        }
    }

    [Serializable]
    public class Defines
    {
        [XmlAttribute(AttributeName = "name")]
        public string DefName { get; set; }
    }

    public class OpcodeInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string stratonName { get; set; }
        public string kind { get; set; }
        public ushort minIn { get; set; }
        public ushort maxIn { get; set; }
        public ushort minOut { get; set; }
        public ushort maxOut { get; set; }
    }
}
