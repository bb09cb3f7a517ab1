/*
 * Answers display questions from the structure document in ICF_Data.StructureFileXDoc and reads
 * checksum information from an IED header. The ShowInTree overloads and GetModuleName look up the
 * Element whose key matches a type name, ignoring case and surrounding spaces. The IED helpers
 * locate the Chks attribute under the header's Info group and return its text or a count derived
 * from its commas.
 */
using System.Linq;
using System.Windows;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Interfaces;
using System;
using Cymemex.Common.ICFDataManager.Models;
using System.Xml.Linq;
using Cymemex.Common.Infrastructure;
using static Cymemex.Common.Infrastructure.ExtensionMethods.ForString;

namespace Cymemex.Common.ICFDataManager.Utils
{
    public static class ICFStructure_utility_fns
    {
        /// <summary>
        /// Example: an RsGroup that is the only child of a parent whose ValKind is not "Set"
        /// returns false without consulting the document. Every other element, and any qualifying
        /// RsGroup, also needs a matching Element entry.
        /// </summary>
        public static bool ShowInTree(IICFElement element)
        {
            var type = element.GetType();

            return (type != typeof(RsGroup) || (type == typeof(RsGroup) && element.Parent != null && (element.Parent.ValKind == "Set" || element.Parent.getAllChildren.Count() > 1))) && ShowInTree(type.Name);
        }


        public static bool ShowInTree(Type tipo)
        {
            return ShowInTree(tipo.Name);
        }
        /// <summary>
        /// Returns false when no structure document is loaded. It also returns false on any
        /// exception, such as more than one matching Element or an Element with no key attribute.
        /// </summary>
        public static bool ShowInTree(string tipoName)
        {
            try
            {
                if (ICF_Data.StructureFileXDoc != null)
                {
                    var elem = ICF_Data.StructureFileXDoc.Root.Elements("Element").SingleOrDefault(att => ((string)att.Attribute("key")).ToUpper().Trim() == tipoName.ToString().ToUpper().Trim());
                    return (elem != null);
                }
                else
                    return false;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Both outputs are cleared first. A missing document or no match leaves both empty. A
        /// missing module attribute throws inside the inner try before anything is assigned, so
        /// both stay empty.
        /// </summary>
        public static void GetModuleName(Type tipo, ref string moduleName, ref string visualType)
        {
            moduleName = "";
            visualType = "";
            try
            {
                if (ICF_Data.StructureFileXDoc != null)
                {
                    var elem = ICF_Data.StructureFileXDoc.Root.Elements("Element").SingleOrDefault(att => ((string)att.Attribute("key")).ToUpper().Trim() == tipo.Name.ToString().ToUpper().Trim());
                    if (elem != null)
                    {
                        try
                        {
                            moduleName = elem.Attribute("module").Value;
                            if (elem.Attribute("visualtype") != null)
                                visualType = elem.Attribute("visualtype").Value;
                            return;
                        }
                        catch { };
                    }
                }
            }
            catch { };
        }


    }

    public static class IED_ModelData_utility
    {
        /// <summary>
        /// Single throws when the header has no Info child or more than one; that exception is not
        /// caught. A missing Chks attribute or a null value yields an empty string.
        /// </summary>
        public static string GetIEDsCompatibleChecksums(IED ied)
        {
            Attrib chks = ied.Header.getAllChildren.Single(grp => grp.Id == "Info").GetAllChildrenDeep().OfType<Attrib>().SingleOrDefault(at => at.Name == "Chks");
            string temp = string.Empty;
            if ((chks != null) && (chks.Value != null))
                temp = chks.Value.ToString();

            return temp;
        }

        /// <summary>
        /// The count is commas plus one: "A1,B2,C3" gives 3, and an empty but non-null value gives
        /// 1. A missing Chks attribute or a null value gives 0.
        /// </summary>
        public static UInt16 GetIEDsNumCompatibleChecksums(IED ied)
        {
            Attrib chks = ied.Header.getAllChildren.Single(grp => grp.Id == "Info").GetAllChildrenDeep().OfType<Attrib>().SingleOrDefault(at => at.Name == "Chks");
            UInt16 temp = 0;
            if ((chks != null) && (chks.Value != null))
            {
                temp = Convert.ToUInt16(chks.Value.ToString().CountOccurencesOfChar(',') + 1);
            }
            return temp;
        }
    }
}
