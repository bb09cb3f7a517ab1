/*
 * Defines three SVGGroup subclasses: Panels, GraphicalDiagrams and SIPCO. Each one differs from
 * its base mainly by setting _userdata to "false" instead of the base default "true". Panels also
 * searches the HMIDataObject lists of all its SVG pages. It selects objects by stereotype and by
 * the value of a key attribute, then reads or overwrites a second attribute on each match. Both
 * searches skip one caller-supplied object, so the object being edited does not match itself.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Correlation of the graphical SVGElement file with HMIPoints defined in HMIPointsDescription.xml file
    /// </summary>
    [System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
    public class Panels : SVGGroup
    {
        /// <summary>
        /// The base constructor sets _userdata to "true", and this assignment runs after it and
        /// replaces that value.
        /// </summary>
        public Panels() : base()
        {
            _userdata = "false";
        }


        /// <summary>
        /// Walks the pages in order and, within each page, its objects in order, and returns the
        /// atribVal value from the first match. For example, with stereot "Block", attribID "Id",
        /// valID "B1" and atribVal "Name", it returns the Name of the first Block whose Id is "B1",
        /// other than excludeObj. It returns null when nothing matches or when the matched value is
        /// not a string.
        /// </summary>
        public string GetFirsValue(string stereot, string attribID, string valID, string atribVal, HMIDataObject excludeObj)
        {
            for (int i = 0; i < this.SVGs.Count; i++)
            {
                for (int j = 0; j < this.SVGs[i].HMIDataObjectList.Count; j++)
                {
                    // excludeObj is compared by reference, so a different object with identical
                    // contents is still matched.
                    if (excludeObj == null || this.SVGs[i].HMIDataObjectList[j] != excludeObj)
                    {
                        if (string.Compare(this.SVGs[i].HMIDataObjectList[j].Stereotype, stereot, true) == 0)
                        {
                            Attrib a = (Attrib)Operators.HMIDataObjMngr.GetAttribByName(this.SVGs[i].HMIDataObjectList[j], attribID);
                            // The key attribute must exist and hold a string that equals valID
                            // when case is ignored; non-string values never match.
                            if (a != null && (a.Value is string) && string.Compare(a.Value as string, valID, true) == 0)
                            {
                                a = (Attrib)Operators.HMIDataObjMngr.GetAttribByName(this.SVGs[i].HMIDataObjectList[j], atribVal);
                                return a.Value as string;
                            }
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Uses the same matching as GetFirsValue, but only on pages flagged as LED pages. It does
        /// not stop at the first match and writes val into the atribVal attribute of every matching
        /// object.
        /// </summary>
        public void SetName2AllBlocks(string stereot, string attribID, string valID, string atribVal, string val, HMIDataObject excludeObj)
        {
            for (int i = 0; i < this.SVGs.Count; i++)
            {
                if (this.SVGs[i].IsLEDPage)
                {
                    for (int j = 0; j < this.SVGs[i].HMIDataObjectList.Count; j++)
                    {
                        if (excludeObj == null || this.SVGs[i].HMIDataObjectList[j] != excludeObj)
                        {
                            if (string.Compare(this.SVGs[i].HMIDataObjectList[j].Stereotype, stereot, true) == 0)
                            {
                                Attrib a = (Attrib)Operators.HMIDataObjMngr.GetAttribByName(this.SVGs[i].HMIDataObjectList[j], attribID);
                                if (a != null && (a.Value is string) && string.Compare(a.Value as string, valID, true) == 0)
                                {
                                    a = (Attrib)Operators.HMIDataObjMngr.GetAttribByName(this.SVGs[i].HMIDataObjectList[j], atribVal);
                                    a.Value = val;
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Correlation of the graphical SVGElement file with HMIPoints defined in HMIPointsDescription.xml file
    /// </summary>
    [System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
    public class GraphicalDiagrams : SVGGroup
    {
        /// <summary>
        /// Replaces the base default "true" with "false", the same way Panels does.
        /// </summary>
        public GraphicalDiagrams() : base()
        {
            _userdata = "false";
        }
    }


    /// <summary>
    /// Correlation of the graphical SVGElement file with HMIPoints defined in HMIPointsDescription.xml file
    /// </summary>
    [System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
    public class SIPCO : SVGGroup
    {
        /// <summary>
        /// Replaces the base default "true" with "false", the same way Panels does.
        /// </summary>
        public SIPCO() : base()
        {
            _userdata = "false";
        }
    }
}
