using System.Collections.Generic;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.XMLLibrary;

namespace ProgrammableLogicModule
{
    /// <summary>
    /// Colums editable for straton variables
    /// </summary>
    [XmlRoot(ElementName = "StratonVarEditCols")]
    [System.Serializable]
    public class StratonVarEditCols
    {
        /// <summary>
        /// These are the values allowed for a column's edit mode: free edit or a choice from a
        /// list.
        /// </summary>
        public const uint K5TMVE_EDIT = (0);
        public const uint K5TMVE_ENUM = (1);

        /// <summary>
        /// VarProperties
        /// </summary>
        [XmlElement]
        public List<VarProperty> VarProperties { get; set; }
    }

    /// <summary>
    /// Save strano editable columns
    /// </summary>
    public static class StratonVarEditColsOperators
    {
        /// <summary>
        /// Save straton variables editable columns
        /// </summary>
        /// <param name="stratonNewCols">new columns</param>
        public static void SaveStratonVarEditCols(StratonVarEditCols stratonNewCols)
        {
            // The "cymemex" prefix is mapped to this URI in the saved file's root element.
            XmlSerializerNamespaces xmlSchemeLocation = new XmlSerializerNamespaces();
            xmlSchemeLocation.Add("cymemex", "www.cymemex.es");
            // This replaces the file at GlobalVariables.K5VarEditNewCols with the new column set.
            XML_basics.SerializeObjectToXmlFile(GlobalVariables.K5VarEditNewCols, stratonNewCols, typeof(StratonVarEditCols), xmlSchemeLocation);
        }
    }
}
