/*
 * Defines the XML-serializable type templates that describe what an ICF model may contain, along
 * with enum definitions and the rules for building dynamic lists of values. Each class that
 * implements IDataType adds lists of nested type definitions and a generic description on top of
 * its model base class. Its AllowedTypes property flattens those lists into one sequence of the
 * types a new child element may take. EnumVal translates marked text when it is read, and
 * GetListValues turns its filters into elements for a caller, either by calling a named operator
 * method or by evaluating a ZPath expression. A partial part of ICFModel adds state that is never
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ICFDataManager.Models
{
    #region ETapas 2018

    #region IEDs

    #region IED Definitions
    // IED Definition
    [Serializable]
    public partial class ItemType : Item, IDataType
    {
        /// <summary>
        /// Each list gathers the repeated XML child elements with its tag name; AllowedTypes reads
        /// these lists, so they hold the type definitions that children of this item may use.
        /// </summary>
        [XmlElement("AttribType")]
        public List<AttribType> _attribTypes { get; set; }

        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> _complexAttribTypes { get; set; }

        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> _listComplexAttribTypes { get; set; }

        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> _dynamicListComplexAttribTypes { get; set; }

        /// <summary>
        /// Raw attribute text, exposed read-only through GenDesc for the IDataType contract; it
        /// stays null when the attribute is absent from the XML.
        /// </summary>
        [XmlAttribute("genericDesc")]
        public string _genDesc;


        public IEnumerable<IDataType> AllowedTypes
        {
            get
            {
                // Builds the sequence in a fixed order: plain attribute types, then complex, list
                // and dynamic list types. Only the first list is passed to Cast directly, so it
                // must be non-null when this getter runs; the other lists are joined through
                // ConcatWNulls.
                return _attribTypes.Cast<IDataType>()
                    .ConcatWNulls(_complexAttribTypes)
                    .ConcatWNulls(_listComplexAttribTypes)
                    .ConcatWNulls(_dynamicListComplexAttribTypes);
            }
        }
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion
    }
    [Serializable]
    public partial class HMIDataObjectType : HMIDataObject, IDataType
    {
        /// <summary>
        /// Nested HMI data object types, so HMI definitions can form a recursive tree.
        /// </summary>
        [XmlElement("HMIDataObjectType")]
        public List<HMIDataObjectType> _hmiDataObjectTypes { get; set; }

        [XmlElement("AttribType")]
        public List<AttribType> _attribTypes { get; set; }

        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> _complexAttribTypes { get; set; }

        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> _listComplexAttribTypes { get; set; }

        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> _dynamicListComplexAttribTypes { get; set; }

        [XmlAttribute("genericDesc")]
        public string _genDesc;


        public IEnumerable<IDataType> AllowedTypes
        {
            get
            {
                // Same combination as ItemType, but nested HMI data object types come first in the
                // sequence; _hmiDataObjectTypes must be non-null because Cast is called on it
                // directly.
                return _hmiDataObjectTypes.Cast<IDataType>()
                    .ConcatWNulls(_attribTypes)
                    .ConcatWNulls(_complexAttribTypes)
                    .ConcatWNulls(_listComplexAttribTypes)
                    .ConcatWNulls(_dynamicListComplexAttribTypes);
            }
        }
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion
    }
    #endregion

    #endregion




    [Serializable]
    public partial class ListComplexAttribType : ListComplexAttrib, IDataType
    {
        #region Xml Attributes
        [XmlElement("AttribType")]
        public List<AttribType> _attribTypes { get; set; }
        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> _complexAttribTypes { get; set; }
        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> _listComplexAttribTypes { get; set; }
        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> _dynamicListComplexAttribTypes { get; set; }
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        #endregion
        #region C# Properties
        public IEnumerable<IDataType> AllowedTypes  // Atributte type of NEW elements
        {
            get
            {
                // Ordering and the non-null rule for _attribTypes match ItemType.AllowedTypes;
                // list and complex types each carry lists of the other, so definitions can nest
                // inside one another.
                return _attribTypes.Cast<IDataType>()
                    .ConcatWNulls(_complexAttribTypes)
                    .ConcatWNulls(_listComplexAttribTypes)
                    .ConcatWNulls(_dynamicListComplexAttribTypes);
            }
        }
        #endregion
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion
    }

    // Complex Att. Type Definition
    [Serializable]
    public partial class ComplexAttribType : ComplexAttrib, IDataType
    {
        #region Xml Attributes
        [XmlElement("AttribType")]
        public List<AttribType> _attribTypes { get; set; }
        [XmlElement("ComplexAttribType")]
        public List<ComplexAttribType> _complexAttribTypes { get; set; }
        [XmlElement("ListComplexAttribType")]
        public List<ListComplexAttribType> _listComplexAttribTypes { get; set; }
        [XmlElement("DynamicListComplexAttribType")]
        public List<DynamicListComplexAttribType> _dynamicListComplexAttribTypes { get; set; }
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        #endregion
        #region C# Properties
        public IEnumerable<IDataType> AllowedTypes  // Atributte type of NEW elements
        {
            get
            {
                return _attribTypes.Cast<IDataType>()
                    .ConcatWNulls(_complexAttribTypes)
                    .ConcatWNulls(_listComplexAttribTypes)
                    .ConcatWNulls(_dynamicListComplexAttribTypes);
            }
        }
        #endregion
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion
    }

    // DynamicListComplexAttribType
    [Serializable]
    public partial class DynamicListComplexAttribType : DynamicListComplexAttrib, IDataType
    {
        #region Xml Attributes
        /// <summary>
        /// Only one complex type is held here instead of lists, and AllowedTypes is built from this
        /// single definition.
        /// </summary>
        [XmlElement("ComplexAttribType")]
        public ComplexAttribType _complexAttribType { get; set; }

        [XmlElement("GetListValues")]
        public GetListValues getListValues { get; set; }

        [XmlAttribute("genericDesc")]
        public string _genDesc;
        #endregion
        #region C# Properties
        public IEnumerable<IDataType> AllowedTypes  // Atributte type of NEW elements
        {
            get
            {
                return _complexAttribType.AsEnumerable();
            }
        }
        #endregion
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion
    }

    // Attribute Type Definition
    [Serializable]
    public partial class AttribType : Attrib, IDataType
    {
        #region Xml Attributes
        [XmlAttribute("genericDesc")]
        public string _genDesc;
        #endregion
        #region C# Properties
        public IEnumerable<IDataType> AllowedTypes  // Atributte type of NEW elements
        {
            get
            {
                // Plain attributes are leaves: no nested type can be added under them, so this
                // sequence is always empty.
                return Enumerable.Empty<IDataType>();
            }
        }
        #endregion
        #region IDataType
        [XmlIgnore]
        public string GenDesc { get { return _genDesc; } }
        #endregion

    }

    [Serializable]
    public partial class EnumType
    {
        [XmlAttribute("idEnum")]
        public string idEnum { get; set; }

        [XmlElement("EnumVal")]
        public List<EnumVal> EnumVals { get; set; }

        /// <summary>
        /// Projects each EnumVal in document order through EnumVal.Value, so translated text is
        /// returned; Values and Ords line up index by index.
        /// </summary>
        public IEnumerable<string> Values
        {
            get
            {
                return EnumVals.Select(en => en.Value);
            }
        }
        public IEnumerable<string> Ords
        {
            get
            {
                return EnumVals.Select(en => en.Ord);
            }
        }

    }
    [Serializable]
    public partial class EnumImageType : EnumType
    {

    }

    [Serializable]
    public partial class EnumVal
    {
        /// <summary>
        /// Raw text content of the EnumVal element, kept untranslated so it is what gets serialized
        /// back.
        /// </summary>
        [XmlText]
        public string _value;

        [XmlAttribute("ord")]
        public string Ord { get; set; }

        [XmlIgnore]
        public string Value
        {
            get
            {
                // Text marked with the "trl:" prefix is looked up through
                // UITextLookupConverter.Traduccion on every read; for example, "trl:Key" is passed
                // whole, prefix included, while "Open" or null are returned as they are.
                if (_value != null && _value.StartsWith("trl:"))
                    return UITextLookupConverter.Traduccion(_value);
                else
                    return _value;
            }
        }
    }

    [Serializable]
    public partial class DynamicEnumType
    {
        [XmlAttribute("idEnum")]
        public string idEnum { get; set; }

        /// <summary>
        /// Gives the enum's values through a GetListValues rule at runtime instead of listing them
        /// as EnumVal elements.
        /// </summary>
        [XmlElement("GetListValues")]
        public GetListValues getListValues { get; set; }
    }


    [Serializable]
    public partial class GetListValues
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("reftype")]
        public string Reftype { get; set; }

        [XmlAttribute("toAttrib")]
        public string ToAttrib { get; set; }

        // Filters of entries will be read from xml
        [XmlElement("filter")]
        public List<Filter> Filters { get; set; }

        /// <summary>
        /// Passed unchanged as the second argument to the method named by each "Func(" filter in
        /// GetElements.
        /// </summary>
        [XmlElement("par")]
        public List<DataUnit.Parameter> Parameters { get; set; }

        #region Get the listOfValues for this control
        /// <summary>
        /// Get the elements that match the functions filters the XML defined.
        /// </summary>
        /// <param name="caller">Element asking for the list of Values</param>
        /// <returns>List of elements that matches the filters, if there is no match-> empty list of elements</returns>
        public IEnumerable<object> GetElements(DataUnit caller)
        {
            // Results from all filters are appended to one list in filter order, with no
            // deduplication; with no filters or no matches, an empty list is returned.
            List<object> res = new List<object>();

            // FilterList is an extension called on this object; it is not a direct read of
            // Filters.
            foreach (string filter in this.FilterList())
            {
                // Filters that begin with "Func(" name a method in DataOperators.FuntionMethods;
                // any other filter is treated as a ZPath expression.
                if (filter.StartsWith("Func("))
                {
                    // For a filter "Func(GetX)", RightOf('(') and then LeftOf(')') keep the text
                    // inside the parentheses, giving GetX as the name to look up.
                    string funcName = filter.RightOf('(').LeftOf(')');
                    // SingleOrDefault gives null when no method has this name and throws if two
                    // methods share it.
                    System.Reflection.MethodInfo method = DataOperators.FuntionMethods.SingleOrDefault(meth => meth.Name == funcName);
                    if (method == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error executing function on Element " + caller.GetReferenceToElement() + "Unknown action : " + funcName);
                    }
                    try
                    {
                        // The method is invoked with a null target, so it must be static, and
                        // receives the caller and Parameters. Its return value is cast to
                        // IEnumerable<object>. Any exception from the call or the cast goes to the
                        // catch below, which reports it together with the caller's reference.
                        res.AddRange((IEnumerable<object>)(method.Invoke(null, new object[] { caller, this.Parameters })));
                    }
                    catch
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error executing function on Element " + caller.GetReferenceToElement() + "Error on action : " + funcName);
                    }
                }
                else
                {
                    // Evaluated relative to the caller. A null result adds nothing, and each
                    // returned item is cast to DataUnit while AddRange enumerates, so a
                    // non-DataUnit item throws InvalidCastException here.
                    var ZpathEvaluation = filter.ZPathEvaluate(caller);
                    if (ZpathEvaluation != null)
                    {
                        res.AddRange(ZpathEvaluation.Cast<DataUnit>());
                    }
                }
            }
            return res;
        }
        #endregion
    }

    [Serializable]
    public partial class Filter
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    public partial class Function
    {
    }

    [Serializable]
    public partial class FilterParameter
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
    #endregion

    #region Functions

    [Serializable]
    public partial class ICFModel
    {
        /// <summary>
        /// Runtime-only state, marked XmlIgnore so none of it is written to or read from the ICF
        /// file.
        /// </summary>
        [XmlIgnore]
        public IED SelectedIED;

        [XmlIgnore]
        public tDataTypeTemplates TypesInSourceSCD;

        /// <summary>
        /// Starts false; nothing in this file sets it.
        /// </summary>
        [XmlIgnore]
        public bool savingToFileIsPending = false;

        /// <summary>
        /// Starts as an empty list, so callers can add pairs without a null check.
        /// </summary>
        [XmlIgnore]
        public List<Tuple<string, string>> ChangedTypesFromSourceSCD = new List<Tuple<string, string>>();

    }
    #endregion
}
