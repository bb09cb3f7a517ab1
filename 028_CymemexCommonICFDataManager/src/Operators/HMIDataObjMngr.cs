/*
 * Static helpers that keep HMI data objects and SVG pages in their containers, find attributes on
 * data objects, decide which stereotypes a page accepts, and draw data objects as SVG elements.
 * Each add or remove touches both the container's typed list and its getAllChildren list, checking
 * membership first so a repeated call adds nothing. Attribute lookups go by case-insensitive name
 * or by ZPath expressions taken from the stereotype model. The drawing methods use those lookups
 * for colours, sizes, text and images before passing shapes to SVGManager, and
 * InsertDataObjectIntoPage can draw one object on both an SLD page and a position page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.XMLLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;
using static Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_ImgMngr;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class HMIDataObjMngr
    {
        /// <summary>
        /// Keeps the SVG's two child collections in step: the object goes into HMIDataObjectList
        /// and into getAllChildren, each only when not already there, so a second call with the
        /// same object changes nothing.
        /// </summary>
        public static void AddHDO2Svg(HMIDataObject hdo, SVG svg)
        {
            if (svg.HMIDataObjectList.Contains(hdo) == false)
            {
                svg.HMIDataObjectList.Add(hdo);
            }
            if (svg.getAllChildren.Contains(hdo) == false)
            {
                svg.getAllChildren.Add(hdo);
            }
        }

        /// <summary>
        /// Same as AddHDO2Svg, except that the object goes to the front of HMIDataObjectList and,
        /// in getAllChildren, directly after the leading run of data objects, so that run stays
        /// together ahead of the other children.
        /// </summary>
        public static void AddHDO2SvgAtPos0(HMIDataObject hdo, SVG svg)
        {
            if (svg.HMIDataObjectList.Contains(hdo) == false)
            {
                svg.HMIDataObjectList.Insert(0, hdo);
            }
            if (svg.getAllChildren.Contains(hdo) == false)
            {
                // Finds the first child that is not a data object. Example: children [H1, H2, S1,
                // T1] stop the loop at 2, giving [H1, H2, new, S1, T1]; when every child is a data
                // object, or the list is empty, the loop runs to the end and the object is
                // appended below.
                int indx;
                indx = 0;
                for (; indx < svg.getAllChildren.Count; indx++)
                {
                    if ((svg.getAllChildren[indx] is HMIDataObject) == false)
                    {
                        break;
                    }
                }
                if (indx < svg.getAllChildren.Count)
                {
                    svg.getAllChildren.Insert(indx, hdo);
                    return;
                }
                svg.getAllChildren.Add(hdo);
            }
        }

        /// <summary>
        /// SVGGroup counterpart of AddHDO2Svg; the object is appended to each of the two lists only
        /// where it is missing.
        /// </summary>
        public static void AddHDO2SvgGroup(HMIDataObject hdo, SVGGroup svg)
        {
            if (svg.HMIDataObjectList.Contains(hdo) == false)
            {
                svg.HMIDataObjectList.Add(hdo);
            }
            if (svg.getAllChildren.Contains(hdo) == false)
            {
                svg.getAllChildren.Add(hdo);
            }
        }

        /// <summary>
        /// Nests a data object inside a host data object; the host's HMIDataObjects and
        /// getAllChildren each receive it once. The child's Parent is not assigned here.
        /// </summary>
        public static void AddHDO2HDO(HMIDataObject hdo, HMIDataObject hostHdo)
        {
            if (hostHdo.HMIDataObjects.Contains(hdo) == false)
            {
                hostHdo.HMIDataObjects.Add(hdo);
            }
            if (hostHdo.getAllChildren.Contains(hdo) == false)
            {
                hostHdo.getAllChildren.Add(hdo);
            }
        }

        /// <summary>
        /// Adds a diagram to the SLD list's SLDs and getAllChildren, skipping either list that
        /// already holds it.
        /// </summary>
        public static void AddSLDiagram2SLDList(SLDiagram newObj, SLDsList sldlist)
        {
            if (sldlist.SLDs.Contains(newObj) == false)
            {
                sldlist.SLDs.Add(newObj);
            }
            if (sldlist.getAllChildren.Contains(newObj) == false)
            {
                sldlist.getAllChildren.Add(newObj);
            }
        }

        /// <summary>
        /// The lock on the group object keeps callers that lock the same group from interleaving
        /// the check-then-add on its two lists; the data-object adders and AddSVG2GD take no lock.
        /// </summary>
        public static void AddSVG2SvgGroup(SVG newsvg, SVGGroup svggroup)
        {
            lock (svggroup)
            {
                if (svggroup.SVGs.Contains(newsvg) == false)
                {
                    svggroup.SVGs.Add(newsvg);
                }
                if (svggroup.getAllChildren.Contains(newsvg) == false)
                {
                    svggroup.getAllChildren.Add(newsvg);
                }
            }
        }

        /// <summary>
        /// Same double insertion as AddSVG2SvgGroup, locking on the HMI object while both lists are
        /// updated.
        /// </summary>
        public static void AddSVG2HMI(SVG newsvg, HMI hmi)
        {
            lock (hmi)
            {
                if (hmi.SVGs.Contains(newsvg) == false)
                {
                    hmi.SVGs.Add(newsvg);
                }
                if (hmi.getAllChildren.Contains(newsvg) == false)
                {
                    hmi.getAllChildren.Add(newsvg);
                }
            }
        }

        /// <summary>
        /// Adds the SVG to the diagrams container's SVGs and getAllChildren without taking a lock.
        /// </summary>
        public static void AddSVG2GD(SVG newsvg, GraphicalDiagrams gd)
        {
            if (gd.SVGs.Contains(newsvg) == false)
            {
                gd.SVGs.Add(newsvg);
            }
            if (gd.getAllChildren.Contains(newsvg) == false)
            {
                gd.getAllChildren.Add(newsvg);
            }
        }

        /// <summary>
        /// Removes the object from both lists; a list that does not hold it is skipped, so removing
        /// twice or removing an unknown object does nothing.
        /// </summary>
        public static void RemoveHDOFromSvg(HMIDataObject hdo, SVG svg)
        {
            if (svg.HMIDataObjectList.Contains(hdo))
            {
                svg.HMIDataObjectList.Remove(hdo);
            }
            if (svg.getAllChildren.Contains(hdo))
            {
                svg.getAllChildren.Remove(hdo);
            }
        }

        /// <summary>
        /// SVGGroup counterpart of RemoveHDOFromSvg, with the same skip-if-absent behaviour on each
        /// list.
        /// </summary>
        public static void RemoveHDOFromSvgGroup(HMIDataObject hdo, SVGGroup svg)
        {
            if (svg.HMIDataObjectList.Contains(hdo))
            {
                svg.HMIDataObjectList.Remove(hdo);
            }
            if (svg.getAllChildren.Contains(hdo))
            {
                svg.getAllChildren.Remove(hdo);
            }
        }

        /// <summary>
        /// Detaches a nested data object from the host's two lists; the child's Parent is left as
        /// it is.
        /// </summary>
        public static void RemoveHDOFromHDO(HMIDataObject hdo, HMIDataObject hostHdo)
        {
            if (hostHdo.HMIDataObjects.Contains(hdo))
            {
                hostHdo.HMIDataObjects.Remove(hdo);
            }
            if (hostHdo.getAllChildren.Contains(hdo))
            {
                hostHdo.getAllChildren.Remove(hdo);
            }
        }

        /// <summary>
        /// Removes each listed data object from getAllChildren before clearing HMIDataObjectList;
        /// the order matters because the loop reads the objects out of HMIDataObjectList, which
        /// holds nothing after Clear. Children that are not data objects stay in getAllChildren.
        /// </summary>
        public static void ClearAllHDOFromSvg(SVG svg)
        {
            for (int i = 0; i < svg.HMIDataObjectList.Count; i++)
            {
                if (svg.getAllChildren.Contains(svg.HMIDataObjectList[i]))
                {
                    svg.getAllChildren.Remove(svg.HMIDataObjectList[i]);
                }
            }
            svg.HMIDataObjectList.Clear();
        }

        /// <summary>
        /// Same two-step clear for an SVGGroup: getAllChildren first, then the data-object list.
        /// </summary>
        public static void ClearAllHDOFromSvgGroup(SVGGroup svg)
        {
            for (int i = 0; i < svg.HMIDataObjectList.Count; i++)
            {
                if (svg.getAllChildren.Contains(svg.HMIDataObjectList[i]))
                {
                    svg.getAllChildren.Remove(svg.HMIDataObjectList[i]);
                }
            }
            svg.HMIDataObjectList.Clear();
        }

        /// <summary>
        /// Same two-step clear for data objects nested in a host data object.
        /// </summary>
        public static void ClearAllHDOFromHDO(HMIDataObject hostHdo)
        {
            for (int i = 0; i < hostHdo.HMIDataObjects.Count; i++)
            {
                if (hostHdo.getAllChildren.Contains(hostHdo.HMIDataObjects[i]))
                {
                    hostHdo.getAllChildren.Remove(hostHdo.HMIDataObjects[i]);
                }
            }
            hostHdo.HMIDataObjects.Clear();
        }

        /// <summary>
        /// Copies a data object by serialising it to an XmlNode and deserialising that node into a
        /// new HMIDataObject, so the copy gets its own objects for whatever the XML carries.
        /// </summary>
        public static void GetCloneFromHMIDataObj(HMIDataObject entryHDO, out HMIDataObject retHDO)
        {
            XmlNode entryNode = XML_basics.SerializeObjectToXmlNode(entryHDO);
            retHDO = (HMIDataObject)XML_basics.DeSerializeXmlNodeToObject(entryNode, typeof(HMIDataObject));

            // These references are assigned from the source after the round trip, so the clone
            // shares the source's stereotype model, show and signal references and Parent,
            // although it is not added to any of the parent's lists here.
            retHDO.StereotypeModel = entryHDO.StereotypeModel;
            retHDO._showRef = entryHDO._showRef;
            retHDO._signalRef = entryHDO._signalRef;

            retHDO.Parent = entryHDO.Parent;
            retHDO._stereotype = entryHDO._stereotype;

            // Runs after the assignments above, so the clone's own stereotype and parent are
            // already set when its children's stereotype models and hierarchy links are rebuilt.
            retHDO.SetChildrenStereotypeModel(false);
            DataOperators.SetHierarchy(retHDO);
            DataOperators.SetStereotypeModels(retHDO);
        }


        /// <summary>
        /// Returns whatever the UI translation lookup gives for the object's Desc key.
        /// </summary>
        public static string GetDesc(HMIDataObject hdo)
        {
            return UITextLookupConverter.Traduccion(hdo.Desc);
        }

        // Get the 'representation' attribute
        public static object GetRepresentationAttrib(HMIDataObject hdo)
        {
            // StereotypeModel must be an HMIDataObjectType: any other value becomes null through
            // the as-cast and reading ShowRef then throws. A null or empty ShowRef means the
            // stereotype defines no representation, and null is returned.
            String idStereotype = (hdo.StereotypeModel as HMIDataObjectType).ShowRef;
            if (string.IsNullOrEmpty(idStereotype))
            {
                return null;
            }
            // Let's try xpath ...
            if (idStereotype.StartsWith("#./Attrib") & idStereotype.EndsWith("#") & idStereotype.Contains("name"))
            {
                // Fast path for one plain attribute: splitting on single quotes must give three
                // pieces with the name between the quotes. Example: #./Attrib[@name='Color']#
                // splits into #./Attrib[@name=, Color and ]#, and the first attribute named Color,
                // in any letter case, is returned.
                string[] test = idStereotype.Split('\'');
                if (test.Count() == 3)
                {
                    for (int a = 0; a < hdo.Attributes.Count(); a++)
                    {
                        if ((hdo.Attributes.ElementAt(a) != null) && (string.Compare(hdo.Attributes.ElementAt(a)._name, test[1], true) == 0))
                        {
                            return hdo.Attributes.ElementAt(a);
                        }
                    }
                }
            }
            // Let's try xpath ...
            if (idStereotype.StartsWith("#./ListComplexAttrib") & idStereotype.EndsWith("#") & idStereotype.Contains("name"))
            {
                // Two-level fast path: five pieces put the list name at index 1 and the attribute
                // name at index 3. Example:
                // #./ListComplexAttrib[@name='Size']/Attrib[@name='SLD']# finds the list named
                // Size and returns its attribute named SLD, both compared case-insensitively.
                string[] test = idStereotype.Split('\'');
                if (test.Count() == 5)
                {
                    for (int a = 0; a < hdo.ListComplexAttributes.Count(); a++)
                    {
                        if ((hdo.ListComplexAttributes.ElementAt(a) != null) && (string.Compare(hdo.ListComplexAttributes.ElementAt(a)._name, test[1], true) == 0))
                        {
                            for (int b = 0; b < hdo.ListComplexAttributes.ElementAt(a).Attributes.Count(); b++)
                            {
                                if ((hdo.ListComplexAttributes.ElementAt(a).Attributes.ElementAt(b) != null) && (string.Compare(hdo.ListComplexAttributes.ElementAt(a).Attributes.ElementAt(b)._name, test[3], true) == 0))
                                {
                                    return hdo.ListComplexAttributes.ElementAt(a).Attributes.ElementAt(b);
                                }
                            }
                        }
                    }
                }
            }
           // When neither fast path returns, the path goes to the ZPath evaluator and the first
           // result is returned cast to Attrib; a first result of another element type throws at
           // the cast, and no results give null.
           IEnumerable<IICFElement> dataUnits;
        dataUnits = ZpathOperators.ZPathEvaluate(idStereotype, hdo);
            if (dataUnits != null)
            {
                foreach (IICFElement du in dataUnits)
                {
                    return (Attrib)du;
                }
            }
            return null;
        }

        // Get the 'signalRef' attribute
        public static object GetSignalRefAttrib(HMIDataObject hdo)
        {
            // Unlike the representation lookup there is no fast path: the signalRef path is
            // evaluated by ZPath only, and an element is returned only when exactly one matches,
            // so zero or several matches give null.
            String idStereotype = (hdo.StereotypeModel as HMIDataObjectType).signalRef;
            if (string.IsNullOrEmpty(idStereotype))
            {
                return null;
            }
            // Let's try xpath ...
            IEnumerable<IICFElement> dataUnits;
            dataUnits = ZpathOperators.ZPathEvaluate(idStereotype, hdo);
            if ((dataUnits != null) && (dataUnits.Count() == 1))
            {
                return dataUnits.ElementAt(0);
            }
            return null;
        }

        /// <summary>
        /// Walks a definitions array and counts the elements that each definition's ShowRef path
        /// yields when evaluated against the stereotype model itself, not against a placed object.
        /// Definitions whose stereotype is missing from the dictionary, is not an HMIDataObjectType
        /// or has an empty ShowRef add nothing to the count.
        /// </summary>
        public static int GetListHMIObjectsMatchedFromArray(ArrayList hmiArrayElements, ref SupportedHMIObjects matchedObjectList)
        {
            int iElementsFound;
            iElementsFound = 0;
            for (int i = 0; i < hmiArrayElements.Count; i++)
            {
                if (hmiArrayElements[i] is HMIDataObjectDef)
                {
                    string idStereotype = (hmiArrayElements[i] as HMIDataObjectDef).Stereotype;
                    if (Models.DataSource.ICF.Stereotypes.StereotypesDictionary.ContainsKey(idStereotype))
                    {
                        Object osdo = Models.DataSource.ICF.Stereotypes.StereotypesDictionary[idStereotype];
                        if (osdo is HMIDataObjectType)
                        {
                            String idRef = (osdo as HMIDataObjectType).ShowRef;
                            if (string.IsNullOrEmpty(idRef))
                            {
                                continue;
                            }
                            IEnumerable<IICFElement> dataUnits;
                            dataUnits = ZpathOperators.ZPathEvaluate(idRef, osdo as DataUnit);
                            // Every result is cast to Attrib and counted, so a path yielding
                            // another element type throws here.
                            foreach (IICFElement du in dataUnits)
                            {
                                Attrib attrib = (Attrib)du;
                                iElementsFound++;
                            }
                        }
                    }
                }
                // Groups are searched recursively and their counts added, and the group is then
                // appended to matchedObjectList after its own nested groups, so inner groups come
                // before the group that holds them.
                if (hmiArrayElements[i] is HMIDataObjectDefGroup)
                {
                    iElementsFound += HMIDataObjMngr.GetListHMIObjectsMatchedFromArray((hmiArrayElements[i] as HMIDataObjectDefGroup).hmiArrayElements, ref matchedObjectList);
                    matchedObjectList.hmiArrayElements.Add(hmiArrayElements[i]);
                }
            }
            return iElementsFound;
        }

        /// <summary>
        /// Builds a new SupportedHMIObjects that receives the groups found in objectList; a null
        /// list or null array returns it empty. The count from the walk is not used here, and
        /// fmElem is not read.
        /// </summary>
        public static SupportedHMIObjects GetListHMIObjectsMatched(SupportedHMIObjects objectList, FrameworkElement fmElem)
        {
            SupportedHMIObjects tempObjList = new SupportedHMIObjects();

            if ((objectList != null) && (objectList.hmiArrayElements != null))
            {
                HMIDataObjMngr.GetListHMIObjectsMatchedFromArray(objectList.hmiArrayElements, ref tempObjList);
            }

            return tempObjList;
        }

        /// <summary>
        /// Case-insensitive search over the plain Attributes first and then every ListComplexAttrib
        /// in order, so a plain attribute shadows one of the same name inside a list. Example: with
        /// Color both plain and inside Size, the plain one is returned. Null when nothing matches.
        /// </summary>
        public static object GetAttribByName(HMIDataObject hdo, String Name)
        {
            for (int i = 0; i < hdo.Attributes.Count; i++)
            {
                if (string.Compare(hdo.Attributes[i].Name, Name, true) == 0)
                {
                    return hdo.Attributes[i];
                }
            }
            for (int i = 0; i < hdo.ListComplexAttributes.Count; i++)
            {
                for (int iAttribs = 0; iAttribs < hdo.ListComplexAttributes[i].Attributes.Count; iAttribs++)
                {
                    if (string.Compare(hdo.ListComplexAttributes[i].Attributes[iAttribs].Name, Name, true) == 0)
                    {
                        return hdo.ListComplexAttributes[i].Attributes[iAttribs];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive lookup inside one ListComplexAttrib; a null list, a null or empty name,
        /// or a list with no Attributes collection all give null.
        /// </summary>
        public static object GetAttribByNameFromListComplexAttrib(ListComplexAttrib lco, String Name)
        {
            if ((lco == null) || (string.IsNullOrEmpty(Name)))
            {
                return null;
            }

            if (lco.Attributes == null)
            {
                return null;
            }

            for (int i = 0; i < lco.Attributes.Count; i++)
            {
                if (string.Compare(lco.Attributes[i].Name, Name, true) == 0)
                {
                    return lco.Attributes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A null data object or empty list name is logged as a critical data inconsistency before
        /// returning null, whereas a missing ListComplexAttributes collection returns null without
        /// logging. The first case-insensitive name match wins.
        /// </summary>
        public static object GetListComplexAttribByName(HMIDataObject hdo, String ListComplexAttribName)
        {
            if ((string.IsNullOrEmpty(ListComplexAttribName)) || (hdo == null))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "Data object cannot be searched: stereotype and dataobject cannot be empty or null !! ");
                return null;
            }
            if (hdo.ListComplexAttributes == null)
            {
                return null;
            }
            for (int i = 0; i < hdo.ListComplexAttributes.Count; i++)
            {
                if (string.Compare(hdo.ListComplexAttributes[i].Name, ListComplexAttribName, true) == 0)
                {
                    return hdo.ListComplexAttributes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Stops at the first list with the given name and returns its first attribute; if that
        /// list is empty the loop breaks rather than trying a later list with the same name.
        /// </summary>
        public static Object GetFirstAttribFromListName(HMIDataObject hdo, String Name)
        {
            if (hdo.ListComplexAttributes != null)
            {
                for (int i = 0; i < hdo.ListComplexAttributes.Count; i++)
                {
                    if (string.Compare(hdo.ListComplexAttributes[i].Name, Name, true) == 0)
                    {
                        if ((hdo.ListComplexAttributes[i].Attributes != null) && (hdo.ListComplexAttributes[i].Attributes.Count > 0))
                        {
                            return hdo.ListComplexAttributes[i].Attributes[0];
                        }
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null is returned both for a missing attribute and for one whose _value is null;
        /// otherwise the value comes back as text.
        /// </summary>
        public static string GetAttribValueByName(HMIDataObject hdo, String Name)
        {
            Attrib attrib = GetAttribByName(hdo, Name) as Attrib;
            if (attrib == null)
            {
                return null;
            }
            if (attrib._value == null)
            {
                return null;
            }
            return attrib._value.ToString();
        }

        /// <summary>
        /// Returns the ShowRef path unparsed; GetRepresentationAttrib resolves the same string to
        /// an attribute object.
        /// </summary>
        public static string GetRepresentationString(HMIDataObject hdo)
        {
            return (hdo.StereotypeModel as HMIDataObjectType).ShowRef;
        }

        /// <summary>
        /// Starts from zero, so an empty list, or one whose orders are all zero or below, gives 0.
        /// Example: orders 3, 7 and 5 give 7.
        /// </summary>
        public static int GetCurrentMaxHMIDataObjectOrder(ObservableCollection<HMIDataObject> HMIDataObjectList)
        {
            int maxZOrder = 0;
            foreach (HMIDataObject hdo in HMIDataObjectList)
            {
                if (hdo.Order > maxZOrder)
                {
                    maxZOrder = hdo.Order;//maximum order set
                }
            }
            return maxZOrder;
        }

        /// <summary>
        /// Reads one number from the object's Size list and uses it for both width and height: the
        /// SLD attribute, or Position when the destination SVG has IsPosition set. Example: a value
        /// of 32 sets sz to 32 by 32 and returns true. Null arguments, a missing list or attribute,
        /// or a value that is not an integer return false and leave sz unchanged.
        /// </summary>
        public static bool GetSizeFromAttrib(SVG svgDest, HMIDataObject dataObj, ref Size sz)
        {
            if ((svgDest == null) || (dataObj == null))
            {
                return false;
            }
            ListComplexAttrib size = (ListComplexAttrib)HMIDataObjMngr.GetListComplexAttribByName(dataObj, "Size");
            String attribToSearch = "SLD";
            if (size != null)
            {
                if (svgDest.IsPosition == true)
                {
                    attribToSearch = "Position";
                }
                Attrib posSlD = (Attrib)HMIDataObjMngr.GetAttribByNameFromListComplexAttrib(size, attribToSearch);
                if (posSlD != null)
                {
                    int size1Val;
                    if (int.TryParse(posSlD.Value.ToString(), out size1Val))
                    {
                        sz.Width = size1Val;
                        sz.Height = size1Val;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads zindex through the general name lookup, so it may also come from inside a
        /// ListComplexAttrib. Without such an attribute the result is 0; a value that
        /// CYMEMEX_HMI_Parse.GetInt rejects is logged as critical with its text, and retInt is
        /// returned as GetInt left it.
        /// </summary>
        public static int GetZIndex(HMIDataObject dataObj)
        {
            int retInt;
            String valueZIndex;
            retInt = 0;

            if (dataObj != null)
            {
                Object attrib;
                attrib = HMIDataObjMngr.GetAttribByName(dataObj, "zindex");
                if ((attrib is Attrib) && (!CYMEMEX_HMI_Parse.GetInt((attrib as Attrib).Value.ToString(), ref retInt)))
                {
                    valueZIndex = "";
                    if ((attrib as Attrib).Value != null)
                    {
                        valueZIndex = (attrib as Attrib).Value.ToString();
                    }
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.ParameterNotAllowed, "HMIDataObjMngr.GetZIndex: wrong value <" + valueZIndex + ">");
                }
            }
            return retInt;
        }

        /// <summary>
        /// Accepts a bare object id or one that begins with the page id followed by one separator
        /// character. Example: page P1 and id P1.Obj3 search for Obj3, while a bare Obj3 is
        /// searched as it stands. A null page or empty id gives null.
        /// </summary>
        public static HMIDataObject GetHMIDataObjectWithThisID(SVG pagSVG, String id)
        {
            if ((pagSVG == null) || (string.IsNullOrEmpty(id)))
            {
                return null;
            }
            string realID;
            realID = id;
            if ((id.IndexOf(pagSVG.Id) == 0) && (id.Length > pagSVG.Id.Length))
            {
                realID = id.Substring(pagSVG.Id.Length + 1);
            }

            if (pagSVG.HMIDataObjectList != null)
            {
                for (int i = 0; i < pagSVG.HMIDataObjectList.Count; i++)
                {
                    // Case-insensitive; the first object with a matching Id is returned, otherwise
                    // null after the loop.
                    if (string.Compare(pagSVG.HMIDataObjectList[i].Id, realID, true) == 0)
                    {
                        return pagSVG.HMIDataObjectList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Extension method that flattens the definition tree depth-first and lazily: definitions
        /// at this level come first, then the contents of each group in order, recursing because
        /// each group is passed back in as a SupportedHMIObjects.
        /// </summary>
        public static IEnumerable<HMIDataObjectDef> GetAllSupportedHMIObjects(this SupportedHMIObjects supportedHMIObj)
        {
            return supportedHMIObj.hmiArrayElements.OfType<HMIDataObjectDef>()
           .Concat(supportedHMIObj.hmiArrayElements.OfType<HMIDataObjectDefGroup>().SelectMany(GetAllSupportedHMIObjects));
        }

        /// <summary>
        /// Returns false when no attribute has the name; otherwise the first match from
        /// GetAttribByName, plain attributes before list ones, takes the new value.
        /// </summary>
        public static bool SetAttribValueByName(HMIDataObject hdo, String Name, String newVal)
        {
            Attrib attrib = ((Attrib)GetAttribByName(hdo, Name));
            if (attrib != null)
            {
                attrib.Value = newVal;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Membership is by reference identity, not by Id, so a clone with the same Id is not
        /// counted as part of the page.
        /// </summary>
        public static bool IsHMIDataObjectPropertyOfSVG(HMIDataObject hdo, SVG pagSVG)
        {
            if ((hdo == null) || (pagSVG == null))
            {
                return false;
            }
            if (pagSVG.HMIDataObjectList != null)
            {
                for (int i = 0; i < pagSVG.HMIDataObjectList.Count; i++)
                {
                    if (Object.ReferenceEquals(pagSVG.HMIDataObjectList[i], hdo) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any null argument returns false before the stereotype test; called directly,
        /// TestStereotypeAllowed would treat a null page type as allowing any page.
        /// </summary>
        public static bool IsStereotypeAllowed(SupportedHMIObjects objectList, String idStereotype, String pageSubtype)
        {
            if ((objectList == null) || (idStereotype == null) || (pageSubtype == null))
            {
                return false;
            }

            return HMIDataObjMngr.TestStereotypeAllowed(objectList, idStereotype, pageSubtype);
        }

        /// <summary>
        /// Any null argument returns false; otherwise visibility comes from the first matching
        /// definition found by TestStereotypeVisible.
        /// </summary>
        public static bool IsStereotypeVisible(SupportedHMIObjects objectList, String idStereotype, String pageSubtype)
        {
            if ((objectList == null) || (idStereotype == null) || (pageSubtype == null))
            {
                return false;
            }

            return HMIDataObjMngr.TestStereotypeVisible(objectList, idStereotype, pageSubtype);
        }

        /// <summary>
        /// Both tests must pass, allowed first and then visible; a null argument fails at once.
        /// </summary>
        public static bool IsStereotypeAllowedAndVisible(SupportedHMIObjects objectList, String idStereotype, String pageSubtype)
        {
            if ((objectList == null) || (idStereotype == null) || (pageSubtype == null))
            {
                return false;
            }

            if (HMIDataObjMngr.TestStereotypeAllowed(objectList, idStereotype, pageSubtype) == false)
            {
                return false;
            }

            if (HMIDataObjMngr.TestStereotypeVisible(objectList, idStereotype, pageSubtype) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks only that the stereotype appears somewhere in the tree, case-insensitively and
        /// through nested groups, with no page filtering.
        /// </summary>
        public static bool CheckStereotypeAllowed(ArrayList hmiArrayElements, String idStereotype)
        {
            if (hmiArrayElements != null)
            {
                for (int i = 0; i < hmiArrayElements.Count; i++)
                {
                    if ((hmiArrayElements[i] is HMIDataObjectDef) && (String.Compare((hmiArrayElements[i] as HMIDataObjectDef).Stereotype, idStereotype, true) == 0))
                    {
                        return true;
                    }
                    if ((hmiArrayElements[i] is HMIDataObjectDefGroup) && CheckStereotypeAllowed((hmiArrayElements[i] as HMIDataObjectDefGroup).hmiArrayElements, idStereotype))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive equality; under String.Compare two nulls are equal and a null never
        /// equals a non-null string.
        /// </summary>
        public static bool TestStereotype(String test1, String test2)
        {
            if (string.Compare(test1, test2, true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searches the definitions in order, descending into groups. The first definition at this
        /// level with the stereotype decides: with no pageType it is allowed, otherwise
        /// TestIncludePage rules and a false ends the search. A group returns only when it allows
        /// the stereotype; a refusal inside a group lets the search go on to later entries.
        /// </summary>
        public static bool TestStereotypeAllowed(SupportedHMIObjects objectList, String elemStereotype, String pageType = null)
        {
            if (objectList != null)
            {
                if (objectList.hmiArrayElements.Count > 0)
                {
                    for (int i = 0; i < objectList.hmiArrayElements.Count; i++)
                    {
                        if (objectList.hmiArrayElements[i] is HMIDataObjectDef)
                        {
                            HMIDataObjectDef hdoDef = objectList.hmiArrayElements[i] as HMIDataObjectDef;
                            if (string.Compare(hdoDef.Stereotype, elemStereotype, true) == 0)
                            {
                                if (pageType == null)
                                {
                                    return true;
                                }
                                //Else, if pageType is specified
                                if (TestIncludePage(hdoDef.exludePages, hdoDef.onPages, pageType) == true)
                                {
                                    return true;
                                }
                                return false;
                            }
                            continue;
                        }
                        if ((objectList.hmiArrayElements[i] is HMIDataObjectDefGroup) && (TestStereotypeAllowed(objectList.hmiArrayElements[i] as HMIDataObjectDefGroup, elemStereotype, pageType) == true))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same walk as TestStereotypeAllowed, but the first matching definition at a level returns
        /// its own TestVisibleOnPage result, true or false, while a group ends the search only when
        /// it reports the stereotype visible.
        /// </summary>
        public static bool TestStereotypeVisible(SupportedHMIObjects objectList, String elemStereotype, String pageType)
        {
            if (objectList != null)
            {
                if (objectList.hmiArrayElements.Count > 0)
                {
                    for (int i = 0; i < objectList.hmiArrayElements.Count; i++)
                    {
                        if (objectList.hmiArrayElements[i] is HMIDataObjectDef)
                        {
                            HMIDataObjectDef hdoDef = objectList.hmiArrayElements[i] as HMIDataObjectDef;
                            if (String.Compare(hdoDef.Stereotype, elemStereotype, true) == 0)
                            {
                                return TestVisibleOnPage(hdoDef.visibility, pageType);
                            }
                            continue;
                        }
                        if ((objectList.hmiArrayElements[i] is HMIDataObjectDefGroup) && (TestStereotypeVisible(objectList.hmiArrayElements[i] as HMIDataObjectDefGroup, elemStereotype, pageType) == true))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Exclusion wins: a page type found in exludePages is refused even when onPages names it,
        /// and a non-empty onPages refuses any page type it does not contain. Both are plain
        /// substring tests. Example: exludePages POS, onPages SLD;POS and pageType POS give false;
        /// with exludePages empty the result is true. Both empty allow every page.
        /// </summary>
        public static bool TestIncludePage(String exludePages, String onPages, String pageType)
        {
            if ((!string.IsNullOrEmpty(exludePages)) && (exludePages.Contains(pageType) == true))
            {
                return false;
            }
            if ((!string.IsNullOrEmpty(onPages)) && (onPages.Contains(pageType) == false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A page type found anywhere in visibleOnPages, as a substring, passes; otherwise it is
        /// refused.
        /// </summary>
        public static bool TestVisibleOnPage(String visibleOnPages, String pageType)
        {
            // if the page is not specified, let's show it !!
            if ((!string.IsNullOrEmpty(visibleOnPages)) && (visibleOnPages.Contains(pageType) == false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Convenience overload whose out-of-canvas warning text is built and then dropped.
        /// </summary>
        public static bool InsertDataObjectIntoPage(HMIDataObject hd1, SVG homeSLDSVG, SVG homePositionSVG, graphPos posSLD, graphPos posPosition, int visibility = 0)
        {
            String Warning;
            Warning = String.Empty;
            return InsertDataObjectIntoPage(hd1, homeSLDSVG, homePositionSVG, posSLD, posPosition, visibility, ref Warning);
        }

        /// <summary>
        /// Draws one data object onto up to two pages, the SLD page and the position page, either
        /// of which may be null. The stereotype selects one branch and each branch returns, so only
        /// one kind of shape is drawn. The result becomes false when a button's link cannot be
        /// resolved, but the button is still drawn; Warning is set when a text object is pulled
        /// back inside a canvas.
        /// </summary>
        public static bool InsertDataObjectIntoPage(HMIDataObject hd1, SVG homeSLDSVG, SVG homePositionSVG, graphPos posSLD, graphPos posPosition, int visibility, ref String Warning)
        {
            bool returnValue;
            returnValue = true;

            Dictionary<String, String> dicStereoType2GraphDef;

            // Stereotypes drawn by reusing a graphic definition; each maps to the definition id
            // cloned from the HMI's Accessories.
            dicStereoType2GraphDef = new Dictionary<String, String> { 
                { "tAUTOMATISMOH", "AutoH" },
                { "tAUTOMATISMOH2", "AutoH2" },
                { "tAUTOMATISMOY2", "AutoY2" }
            };

            // Computed once and passed unchanged to the shape-adding calls for both pages.
            int hashCode = hd1.GetHashCode();

            // Cross-links the two pages before any branch runs, whatever the stereotype.
            SVGManager.SetCrossLinkAtSVGs(homeSLDSVG, homePositionSVG);

            // Definition-based stereotypes are drawn on the SLD page only: the definition is
            // cloned into the page's defs when the page lacks it, and a use element pointing at it
            // is added. The position page gets nothing, and the method returns here even when
            // homeSLDSVG is null.
            foreach (KeyValuePair<String, String> kvp in dicStereoType2GraphDef)
            {
                if (HMIDataObjMngr.TestStereotype(kvp.Key, hd1.Stereotype) == true)
                {
                    String idGraf2Use;
                    idGraf2Use = kvp.Value;
                    if (homeSLDSVG != null)
                    {
                        if (homeSLDSVG.ContainsAtDefs(idGraf2Use) == false)
                        {
                            HMI myHMI;
                            myHMI = homeSLDSVG.getHMI();
                            if (myHMI != null)
                            {
                                GraphDef graphDef;
                                // Add definition graphDef at SLD
                                graphDef = myHMI.CloneGraphDefs(myHMI.Accessories, idGraf2Use);
                                homeSLDSVG.GetDefs().elemComp.Add(graphDef);
                            }
                        }

                        // pos -> gPosition!!
                        SVGManager.AddUse2SVG(homeSLDSVG, hd1.Id, posSLD, idGraf2Use);
                    }
                    return returnValue;
                }
            }

            if (
                 (HMIDataObjMngr.TestStereotype("tBUTTONLed", hd1.Stereotype)) ||
                 (HMIDataObjMngr.TestStereotype("tBUTTONSld", hd1.Stereotype)) ||
                 (HMIDataObjMngr.TestStereotype("tBUTTONPos", hd1.Stereotype)) ||
                 (HMIDataObjMngr.TestStereotype("tBUTTONFromSldToSld", hd1.Stereotype))
               )
            {
                // Button stereotypes resolve linkedID to a target; an SVG target's Name or an
                // SVGGroup's GrpName becomes the tooltip, and the raw linkedID text stays as
                // tooltip otherwise. An unresolved target is logged and makes the result false,
                // yet the button is still added below.
                BotonPasoA tipo = BotonPasoA.BotonPasoARepresentado;
                String linkId = null;
                String botonLinkedID;
                botonLinkedID = HMIDataObjMngr.GetAttribValueByName(hd1, Constants.TagAttrib_linkedID);

                Object toolTipObj;
                toolTipObj = DataOperators.GetReferencedElement(botonLinkedID, hd1, false, true);
                String toolTipTxt;
                toolTipTxt = botonLinkedID;
                if (toolTipObj == null)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "InsertDataObjectIntoPage: GetReferencedElement (" + botonLinkedID + ",hd1) has returned null!! ");
                    returnValue = false;
                }
                else
                {
                    if (toolTipObj is SVG)
                    {
                        toolTipTxt = (toolTipObj as SVG).Name;
                    }
                    if (toolTipObj is SVGGroup)
                    {
                        toolTipTxt = (toolTipObj as SVGGroup).GrpName;
                    }
                }

                // tBUTTONLed and tBUTTONSld keep a null linkId; only the two stereotypes below
                // carry a target id.
                if (HMIDataObjMngr.TestStereotype("tBUTTONLed", hd1.Stereotype) == true)
                {
                    tipo = BotonPasoA.BotonPasoALed; // Ver codOrdEjecucion.pal
                }
                // Clearing homePositionSVG sends this button to the SLD page through the fallback
                // at the end of the branch.
                if (HMIDataObjMngr.TestStereotype("tBUTTONPos", hd1.Stereotype) == true)
                {
                    tipo = BotonPasoA.BotonPasoALocalizacion; // Ver codOrdEjecucion.pal
                    homePositionSVG = null; // Si no voy a localización, me quedo en el SLD.
                    // If the referenced element is not an SVG, linkId stays null and the error
                    // below is logged.
                    linkId = (toolTipObj is SVG) ? (toolTipObj as SVG).Id : null; // Id de la locaclizacion a la que te lleva el botón
                    if (string.IsNullOrEmpty(linkId))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "InsertDataObjectIntoPage: linkID at tBUTTONPos cannot be null !! ");
                        returnValue = false;
                    }
                }
                // tBUTTONFromSldToSld also lands on the SLD page, but links to an SVGGroup through
                // its ID.
                if (HMIDataObjMngr.TestStereotype("tBUTTONFromSldToSld", hd1.Stereotype) == true)
                {
                    tipo = BotonPasoA.BotonPasoARepresentado; // Ver codOrdEjecucion.pal
                    homePositionSVG = null; // Si no voy a localización, me quedo en el SLD.
                    // The same holds here: a tBUTTONFromSldToSld link that does not resolve to an
                    // SVGGroup leaves linkId null.
                    linkId = (toolTipObj is SVGGroup) ? (toolTipObj as SVGGroup).ID : null; // Id de la locaclizacion a la que te lleva el botón
                    if (string.IsNullOrEmpty(linkId))
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "InsertDataObjectIntoPage: linkID at tBUTTONFromSldToSld cannot be null !! ");
                        returnValue = false;
                    }
                }
                // The button goes on one page only: the position page when there is one, otherwise
                // the SLD page. Example: a tBUTTONLed with both pages given appears only on the
                // position page.
                if (homePositionSVG != null)
                {
                    SVGManager.AddButton2SVG(homePositionSVG, tipo, hd1, posPosition, toolTipTxt, linkId);
                    return returnValue;
                }

                if (homeSLDSVG != null)
                {
                    SVGManager.AddButton2SVG(homeSLDSVG, tipo, hd1, posSLD, toolTipTxt, linkId);
                }
                return returnValue;
            }

            // Line-like stereotypes. Each page draws its own subset: the position page takes tLINE
            // and tBUSBARREF, the SLD page takes tLINE and tBUSBAR, so tBUSBAR never reaches the
            // position page and tBUSBARREF never reaches the SLD page. The colour defaults to
            // #FF00FF unless Rep is set, and orientation 0 is replaced only for tLINE.
            if ((HMIDataObjMngr.TestStereotype("tBUSBAR", hd1.Stereotype)) ||
               (HMIDataObjMngr.TestStereotype("tBUSBARREF", hd1.Stereotype)) ||
               (HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype)))
            {
                double lineWidth;
                String fgColor;

                fgColor = "#FF00FF";
                String lineOrientation;
                lineOrientation = "0";

                Object attrib;
                attrib = HMIDataObjMngr.GetAttribByName(hd1, "Rep");
                if ((attrib != null) && (attrib is Attrib))
                {
                    fgColor = (attrib as Attrib).Value.ToString();
                }

                if (HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype) == true)
                {
                    attrib = HMIDataObjMngr.GetAttribByName(hd1, "orientation");
                    if ((attrib != null) && (attrib is Attrib))
                    {
                        lineOrientation = (attrib as Attrib).Value.ToString();
                    }
                }

                // Widths differ by page and stereotype: 6 for tLINE and 8 for tBUSBARREF here,
                // against 3 and 4 on the SLD page below.
                if (homePositionSVG != null)
                {
                    if ((HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype)) ||
                        (HMIDataObjMngr.TestStereotype("tBUSBARREF", hd1.Stereotype)))
                    {
                        if (HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype) == true)
                        {
                            lineWidth = 6;  // Ver codOrdEjecucion.pal
                        }
                        else
                        {
                            lineWidth = 8;  // Ver codOrdEjecucion.pal
                        }


                        // A tBUSBARREF takes its colour, label colours and label from the element
                        // named by its linkedID attribute, resolved from the position page's IED.
                        if (HMIDataObjMngr.TestStereotype("tBUSBARREF", hd1.Stereotype) == true)
                        {
                            object toolTipObj;

                            attrib = HMIDataObjMngr.GetAttribByName(hd1, Constants.TagAttrib_linkedID);

                            if ((attrib != null) && (attrib is Attrib))
                            {
                                // The referenced busbar is looked up from the IED of the position
                                // page, which is the page being drawn here.
                                toolTipObj = DataOperators.GetReferencedElement((attrib as Attrib).Value.ToString(), homePositionSVG.getIED(), false, true);
                                // When the target is a data object, its Rep colour replaces
                                // fgColor, and the label colours of the drawing element in its
                                // parent SVG whose objId equals its Id, compared case-sensitively,
                                // are copied into posPosition, changing the caller's graphPos.
                                if ((toolTipObj != null) && (toolTipObj is HMIDataObject))
                                {
                                    Attrib repAttrib;

                                    attrib = HMIDataObjMngr.GetAttribByName(toolTipObj as HMIDataObject, "Rep");
                                    if ((attrib != null) && (attrib is Attrib))
                                    {
                                        fgColor = (attrib as Attrib).Value.ToString();
                                    }

                                    // Buscar en sobre el SVG la posición de la barra de referencia
                                    if ((toolTipObj as HMIDataObject).Parent != null && (toolTipObj as HMIDataObject).Parent is SVG)
                                    {
                                        for (int j = 0; j < ((toolTipObj as HMIDataObject).Parent as SVG).svgListElements.Count; j++)
                                        {
                                            if (((toolTipObj as HMIDataObject).Parent as SVG).svgListElements[j] is lineElement)
                                            {
                                                lineElement tmpLE = ((toolTipObj as HMIDataObject).Parent as SVG).svgListElements[j] as lineElement;
                                                if (string.Compare(tmpLE.objId, (toolTipObj as HMIDataObject).Id) == 0)
                                                {
                                                    posPosition.labelBackColor = tmpLE.label_bgcolor;
                                                    posPosition.labelFrontColor = tmpLE.label_fgcolor;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // The target's Label is written into hd1's own Label
                                    // attribute, so this branch changes the data object as well as
                                    // the drawing; nothing is written when hd1 has no Label
                                    // attribute.
                                    repAttrib = (Attrib)HMIDataObjMngr.GetAttribByName(toolTipObj as HMIDataObject, "Label");
                                    if ((repAttrib != null) && (repAttrib is Attrib))
                                    {
                                        HMIDataObjMngr.SetAttribValueByName(hd1, "Label", repAttrib.Value.ToString());
                                    }
                                }
                            }
                        }

                        SVGManager.AddLine2SVG(homePositionSVG, fgColor, lineWidth, hd1.Id, posPosition, hashCode, visibility, lineOrientation);
                    }
                }

                // SLD page drawing for tLINE and tBUSBAR, reusing the colour and orientation found
                // above.
                if (homeSLDSVG != null)
                {
                    if ((HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype)) ||
                        (HMIDataObjMngr.TestStereotype("tBUSBAR", hd1.Stereotype)))
                    {
                        if (HMIDataObjMngr.TestStereotype("tLINE", hd1.Stereotype) == true)
                        {
                            lineWidth = 3;  // Ver codOrdEjecucion.pal
                        }
                        else
                        {
                            lineWidth = 4;  // Ver codOrdEjecucion.pal
                        }

                        // On the SLD page the id is prefixed with the position page id when there
                        // is one. Example: position page Pos1 and object L7 give Pos1.L7; with no
                        // position page the id stays L7.
                        String idToShow;
                        idToShow = hd1.Id;
                        if (homePositionSVG != null)
                        {
                            idToShow = homePositionSVG.Id + "." + hd1.Id;
                        }

                        SVGManager.AddLine2SVG(homeSLDSVG, fgColor, lineWidth, idToShow, posSLD, hashCode, visibility, lineOrientation);
                    }
                }
                return returnValue;
            }

            // Rectangle stereotypes. The colour attribute depends on the stereotype: Color for
            // tFRAME, Color_CBROpen for tEXTRAIDO and Color_FondoDesactivada for tHMICBR_2I, with
            // #FFFF0000 as default. tFRAME keeps a null fill and a stroke width of 3.
            if ((HMIDataObjMngr.TestStereotype("tFRAME", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tHMICBR_2I", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tEXTRAIDO", hd1.Stereotype)))
            {
                String fgColor;
                String bgColor;
                fgColor = "#FFFF0000";
                bgColor = null;
                Object attrib;
                double frameWidth;

                frameWidth = 3;

                if (HMIDataObjMngr.TestStereotype("tFRAME", hd1.Stereotype))
                {
                    attrib = HMIDataObjMngr.GetAttribByName(hd1, "Color");
                }
                else if (HMIDataObjMngr.TestStereotype("tEXTRAIDO", hd1.Stereotype))
                {
                    attrib = HMIDataObjMngr.GetAttribByName(hd1, "Color_CBROpen");
                }
                else
                {
                    attrib = HMIDataObjMngr.GetAttribByName(hd1, "Color_FondoDesactivada");
                }
                if ((attrib != null) && (attrib is Attrib))
                {
                    fgColor = (attrib as Attrib).Value.ToString();
                }

                // tEXTRAIDO and tHMICBR_2I are filled with the stroke colour and drawn with stroke
                // width 0. Their size starts at 24 by 24 on each page and is replaced per page
                // when GetSizeFromAttrib succeeds. Example: if the lookup for the SLD page finds
                // 40, posSLD becomes 40 by 40 while posPosition stays 24 by 24 unless its own
                // lookup succeeds.
                if ((HMIDataObjMngr.TestStereotype("tEXTRAIDO", hd1.Stereotype)) || (HMIDataObjMngr.TestStereotype("tHMICBR_2I", hd1.Stereotype)))
                {
                    bgColor = fgColor;

                    // Por defecto el tamaño del rectángulo será 24 x 24
                    if (posPosition != null)
                    {
                        posPosition.sizX = posPosition.sizY = 24;
                    }
                    if (posSLD != null)
                    {
                        posSLD.sizX = posSLD.sizY = 24;
                    }

                    Size sz;
                    sz = new Size();
                    if ((homeSLDSVG != null) && (posSLD != null))
                    {
                        if (HMIDataObjMngr.GetSizeFromAttrib(homeSLDSVG, hd1, ref sz) == true)
                        {
                            posSLD.sizX = sz.Width;
                            posSLD.sizY = sz.Height;
                        }
                    }
                    sz = new Size();
                    if ((homePositionSVG != null) && (posPosition != null))
                    {
                        if (HMIDataObjMngr.GetSizeFromAttrib(homePositionSVG, hd1, ref sz) == true)
                        {
                            posPosition.sizX = sz.Width;
                            posPosition.sizY = sz.Height;
                        }
                    }

                    frameWidth = 0;
                }

                // The position page gets the bare id, while the SLD copy below gets the prefixed
                // id as in the line branch.
                if (homePositionSVG != null)
                {
                    SVGManager.AddRect2SVG(homePositionSVG, fgColor, bgColor, hd1.Id, posPosition, hashCode, visibility, frameWidth);
                }

                if (homeSLDSVG != null)
                {
                    String idToShow;
                    idToShow = hd1.Id;
                    if (homePositionSVG != null)
                    {
                        idToShow = homePositionSVG.Id + "." + hd1.Id;
                    }
                    SVGManager.AddRect2SVG(homeSLDSVG, fgColor, bgColor, idToShow, posSLD, hashCode, visibility, frameWidth);
                }
                return returnValue;
            }

            // Ellipse stereotype: colour from Color, default #FFFF0000, then the same page and id
            // handling as the rectangles.
            if (HMIDataObjMngr.TestStereotype("tCIRCLE", hd1.Stereotype))
            {
                String fgColor;
                fgColor = "#FFFF0000";
                Object attrib;


                attrib = HMIDataObjMngr.GetAttribByName(hd1, "Color");
                if ((attrib != null) && (attrib is Attrib))
                {
                    fgColor = (attrib as Attrib).Value.ToString();
                }

                if (homePositionSVG != null)
                {
                    SVGManager.AddEllipse2SVG(homePositionSVG, fgColor, hd1.Id, posPosition, hashCode, visibility);
                }

                if (homeSLDSVG != null)
                {
                    String idToShow;
                    idToShow = hd1.Id;
                    if (homePositionSVG != null)
                    {
                        idToShow = homePositionSVG.Id + "." + hd1.Id;
                    }
                    SVGManager.AddEllipse2SVG(homeSLDSVG, fgColor, idToShow, posSLD, hashCode, visibility);
                }
                return returnValue;
            }

            // Text-like stereotypes. posSLD is read here without a null check, so it must be
            // non-null for these stereotypes even when only the position page is drawn; its label
            // colours, converted for SVG, replace the default red background and black text.
            if (
                (HMIDataObjMngr.TestStereotype("tTEXT", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tMEASURE", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tCOUNTER", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tTOMA", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tSETTING", hd1.Stereotype)) ||
                (HMIDataObjMngr.TestStereotype("tAnalogSetPoint", hd1.Stereotype))
              )
            {
                // Default kind for measures, counters, settings and set points; tTEXT and tTOMA
                // switch to pure text below.
                labelData tipo = labelData.txtConRepresentacion;
                String bgColor;
                String fgColor;
                bgColor = "#FFFF0000";
                fgColor = "#FF000000";
                if (string.IsNullOrEmpty(posSLD.labelFrontColor) == false)
                {
                    fgColor = CYMEMEX_HMI_Converters.StringColor2StringSVG(posSLD.labelFrontColor);
                }
                if (string.IsNullOrEmpty(posSLD.labelBackColor) == false)
                {
                    bgColor = CYMEMEX_HMI_Converters.StringColor2StringSVG(posSLD.labelBackColor);
                }
                String whatToShow;
                whatToShow = "0";

                // tTEXT shows its Text attribute, which is null when the attribute is missing or
                // its value is null.
                if (HMIDataObjMngr.TestStereotype("tTEXT", hd1.Stereotype) == true)
                {
                    whatToShow = HMIDataObjMngr.GetAttribValueByName(hd1, "Text");
                    tipo = labelData.txtPuro;
                }

                // tTOMA shifts the x position of each given graphPos by stereotype, with true for
                // the SLD page and false for the position page, passing no decimals and no label;
                // its text stays 0.
                if (HMIDataObjMngr.TestStereotype("tTOMA", hd1.Stereotype) == true)
                {
                    tipo = labelData.txtPuro;
                    if (posSLD != null)
                    {
                        CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsFromConsola2SVG(hd1.Stereotype, true, 0, "", ref posSLD.posX);
                    }
                    if (posPosition != null)
                    {
                        CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsFromConsola2SVG(hd1.Stereotype, false, 0, "", ref posPosition.posX);
                    }
                }

                // Numeric stereotypes show a zero formatted with AnalogDecimals as the N
                // precision. Example: AnalogDecimals 2 gives format N2, 0.00 in a culture with a
                // point separator. The parsed count and the Label text feed the x adjustment for
                // each page; a count that does not parse is passed as 0.
                if ((HMIDataObjMngr.TestStereotype("tMEASURE", hd1.Stereotype) == true) ||
                    (HMIDataObjMngr.TestStereotype("tCOUNTER", hd1.Stereotype) == true) ||
                    (HMIDataObjMngr.TestStereotype("tSETTING", hd1.Stereotype) == true) ||
                    (HMIDataObjMngr.TestStereotype("tAnalogSetPoint", hd1.Stereotype) == true))
                {
                    String decimals;
                    decimals = HMIDataObjMngr.GetAttribValueByName(hd1, "AnalogDecimals");
                    whatToShow = (0).ToString("N" + decimals);
                    int numDecimals;
                    numDecimals = 0;
                    int.TryParse(decimals, out numDecimals);
                    String textoToShow;

                    textoToShow = HMIDataObjMngr.GetAttribValueByName(hd1, "Label");

                    if (posSLD != null)
                    {
                        CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsFromConsola2SVG(hd1.Stereotype, true, numDecimals, textoToShow, ref posSLD.posX);
                    }
                    if (posPosition != null)
                    {
                        CYMEMEX_HMI_Converters.AdjustXTextAndLabelElementsFromConsola2SVG(hd1.Stereotype, false, numDecimals, textoToShow, ref posPosition.posX);
                    }
                }

                // Text that starts beyond the position page's width is moved to 100 units short of
                // that width and reported in Warning. Example: width 800 and posX 950 give posX
                // 700, and the message lists the new and old coordinates. Only x is checked.
                if (homePositionSVG != null)
                {
                    Double w;
                    w = Convert.ToDouble(homePositionSVG._Width, Constants.cultureNeutral);
                    Double oldPosX;
                    oldPosX = posPosition.posX;
                    if (posPosition.posX > w)
                    {
                        posPosition.posX = w - 100;
                        Warning =
                            UITextLookupConverter.Traduccion("ObjectPositionedOutOfCanvas") +
                            ". " +
                            UITextLookupConverter.Traduccion("Object") +
                            ": " + hd1.Desc.ToString() +
                            " - " +
                            UITextLookupConverter.Traduccion("Position") + ": " + homePositionSVG.Name.ToString() + ". " +
                            Constants.NewLineLineFeedString + Constants.TabString +
                            UITextLookupConverter.Traduccion("NewCoord") + ": " +
                            Convert.ToString(posPosition.posX, Constants.cultureNeutral) + "," +
                            Convert.ToString(posPosition.posY, Constants.cultureNeutral) + Constants.NewLineLineFeedString + Constants.TabString +
                            UITextLookupConverter.Traduccion("OldCoord") + ": " +
                            Convert.ToString(oldPosX, Constants.cultureNeutral) + "," +
                            Convert.ToString(posPosition.posY, Constants.cultureNeutral)
                            ;
                    }
                    SVGManager.AddText2SVG(homePositionSVG, bgColor, fgColor, whatToShow, hd1.Id, posPosition, hashCode, visibility, tipo);
                }

                // Same check for the SLD page; when both pages overflow, this warning replaces the
                // one built for the position page.
                if (homeSLDSVG != null)
                {
                    Double w = Convert.ToDouble(homeSLDSVG._Width, Constants.cultureNeutral);

                    Double oldPosX = posSLD.posX;
                    if (posSLD.posX > w)
                    {
                        posSLD.posX = w - 100;
                        Warning =
                            UITextLookupConverter.Traduccion("ObjectPositionedOutOfCanvas") +
                            ". " +
                            UITextLookupConverter.Traduccion("Object") +
                            ": " + hd1.Desc.ToString() +
                            " - " +
                            UITextLookupConverter.Traduccion("SLD") + ": " + homeSLDSVG.Name.ToString() + ". " +
                            Constants.NewLineLineFeedString + Constants.TabString +
                            UITextLookupConverter.Traduccion("NewCoord") + ": " +
                            Convert.ToString(posSLD.posX, Constants.cultureNeutral) + "," +
                            Convert.ToString(posSLD.posY, Constants.cultureNeutral) + Constants.NewLineLineFeedString + Constants.TabString +
                            UITextLookupConverter.Traduccion("OldCoord") + ": " +
                            Convert.ToString(oldPosX, Constants.cultureNeutral) + "," +
                            Convert.ToString(posSLD.posY, Constants.cultureNeutral)
                            ;
                    }

                    // SLD text uses the position-page-prefixed id when a position page exists.
                    String idToShow;
                    idToShow = hd1.Id;
                    if (homePositionSVG != null)
                    {
                        idToShow = homePositionSVG.Id + "." + hd1.Id;
                    }
                    SVGManager.AddText2SVG(homeSLDSVG, bgColor, fgColor, whatToShow, idToShow, posSLD, hashCode, visibility, tipo);
                }
                return returnValue;
            }


            // Any other stereotype is drawn from its representation attribute. An image-file
            // reference is added as an image on each page; any other reference must resolve to a
            // definition id through GetImgRef and is added as a use element, and if it does not
            // resolve nothing is drawn. Without a representation attribute nothing is drawn and
            // the result stays true.
            Object atributo;
            atributo = HMIDataObjMngr.GetRepresentationAttrib(hd1);
            if (atributo is Attrib)
            {
                String imgToUse;
                imgToUse = (atributo as Attrib).Value.ToString();
                if (CYMEMEX_HMI_ImgMngr.GetImgOrigen(imgToUse) == imgOrigen.imgFile)
                {
                    if (homePositionSVG != null)
                    {
                        SVGManager.AddIMmg2SVG(homePositionSVG, imgToUse, hd1.Id, posPosition, hashCode, visibility);
                    }
                    if (homeSLDSVG != null)
                    {
                        String idToShow;
                        idToShow = hd1.Id;
                        if (homePositionSVG != null)
                        {
                            idToShow = homePositionSVG.Id + "." + hd1.Id;
                        }
                        SVGManager.AddIMmg2SVG(homeSLDSVG, imgToUse, idToShow, posSLD, hashCode, visibility);
                    }
                }
                else
                {
                    String idImgToUse;
                    idImgToUse = "";
                    if (CYMEMEX_HMI_ImgMngr.GetImgRef(imgToUse, ref idImgToUse) == false)
                    {
                        return returnValue;
                    }

                    if (homePositionSVG != null)
                    {
                        SVGManager.AddUse2SVG(homePositionSVG, hd1.Id, posPosition, idImgToUse, hashCode, visibility);
                    }
                    if (homeSLDSVG != null)
                    {
                        String idToShow;
                        idToShow = hd1.Id;
                        if (homePositionSVG != null)
                        {
                            idToShow = homePositionSVG.Id + "." + hd1.Id;
                        }
                        SVGManager.AddUse2SVG(homeSLDSVG, idToShow, posSLD, idImgToUse, hashCode, visibility);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Wraps the coordinates in a graphPos and draws the object as text.
        /// </summary>
        public static bool InsertTextDataObjectIntoSVG(HMIDataObject hd1, SVG homeSVG, double posx, double posy)
        {
            graphPos posStyle;
            posStyle = new graphPos(posx, posy);
            return HMIDataObjMngr.InsertTextDataObjectIntoSVG(hd1, homeSVG, posStyle);
        }

        /// <summary>
        /// Draws the object as text with no label. Colours come from the BackGroundColor and
        /// ForeGroundColor attributes, defaulting to red and black. Returns false and draws nothing
        /// when homeSVG is null.
        /// </summary>
        public static bool InsertTextDataObjectIntoSVG(HMIDataObject hd1, SVG homeSVG, graphPos pos)
        {
            int hashCode = hd1.GetHashCode();
            if (homeSVG == null)
            {
                hashCode = 0;
            }
            String bgColor;
            String fgColor;
            bgColor = "#FFFF0000";
            fgColor = "#FF000000";
            String whatToShow;
            whatToShow = "0";
            Object attrib;


            attrib = HMIDataObjMngr.GetAttribByName(hd1, "BackGroundColor");
            if ((attrib != null) && (attrib is Attrib))
            {
                bgColor = (attrib as Attrib).Value.ToString();
            }
            attrib = HMIDataObjMngr.GetAttribByName(hd1, "ForeGroundColor");
            if ((attrib != null) && (attrib is Attrib))
            {
                fgColor = (attrib as Attrib).Value.ToString();
            }

            // On a monochrome screen each colour is replaced by the screen's configured colour,
            // but only when that colour list holds exactly one entry. getHMI must return an HMI
            // with screenProp and Colors set, since the chain is dereferenced without checks.
            if ((homeSVG != null) && (homeSVG.getHMI().screenProp.MonoChrome == true))
            {
                if (homeSVG.getHMI().screenProp.Colors.BackGround._ColorList.Count() == 1)
                {
                    bgColor = CYMEMEX_HMI_Converters.GetColorStringFromString(homeSVG.getHMI().screenProp.Colors.BackGround._ColorList[0], true);
                }
                if (homeSVG.getHMI().screenProp.Colors.StrokeColors._ColorList.Count() == 1)
                {
                    fgColor = CYMEMEX_HMI_Converters.GetColorStringFromString(homeSVG.getHMI().screenProp.Colors.StrokeColors._ColorList[0], true);
                }
            }

            // Text priority: the Text attribute, then InputText, then a zero formatted with
            // AnalogDecimals. Example: no Text, no InputText and AnalogDecimals 1 give 0.0 in a
            // culture with a point separator.
            whatToShow = HMIDataObjMngr.GetAttribValueByName(hd1, "Text");
            if (whatToShow == null)
            {
                whatToShow = HMIDataObjMngr.GetAttribValueByName(hd1, "InputText");
                if (whatToShow == null)
                {
                    // Read decimals atribute
                    String decimals;
                    decimals = HMIDataObjMngr.GetAttribValueByName(hd1, "AnalogDecimals");
                    whatToShow = (0).ToString("N" + decimals);
                }
            }

            if (homeSVG != null)
            {

                String idToShow;
                idToShow = hd1.Id;

                SVGManager.AddText2SVG(homeSVG, bgColor, fgColor, whatToShow, idToShow, pos, hashCode, 0, Constants.labelData.NoLabel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the coordinates in a graphPos and draws the object as an image.
        /// </summary>
        public static bool InsertImageDataObjectIntoSVG(HMIDataObject hd1, SVG homeSVG, double posx, double posy, bool dataobject_base = false)
        {
            graphPos posStyle;
            posStyle = new graphPos(posx, posy);
            return HMIDataObjMngr.InsertImageDataObjectIntoSVG(hd1, homeSVG, posStyle, dataobject_base);
        }

        /// <summary>
        /// Draws the object as an image; with dataobject_base set, a null id is passed on instead
        /// of the object's Id. Any exception is logged through ThrowErrorDeveloper and returns
        /// false.
        /// </summary>
        public static bool InsertImageDataObjectIntoSVG(HMIDataObject hd1, SVG homeSVG, graphPos pos, bool dataobject_base)
        {
            try
            {
                int hashCode = hd1.GetHashCode();
                if (homeSVG == null)
                {
                    hashCode = 0;
                }

                String idToShow = null;
                if (!dataobject_base)
                {
                    idToShow = hd1.Id;
                }

                Object atributo;
                atributo = HMIDataObjMngr.GetRepresentationAttrib(hd1);

                // Without a representation attribute the built-in DataObj.png resource is drawn,
                // and true is returned even when there is no SVG to draw on.
                if (atributo == null)
                {
                    if (homeSVG != null)
                    {
                        SVGManager.AddIMmg2SVG(homeSVG, "image:resources:DataObj.png", idToShow, pos, hashCode, 0);
                        return true;
                    }
                    return true;
                }
                // An image file is added directly; any other reference must resolve to a
                // definition id through GetImgRef and is added as a use element. False comes back
                // when the reference does not resolve, when homeSVG is null, or when the
                // representation is not an Attrib.
                if (atributo is Attrib)
                {
                    String imgToUse;
                    imgToUse = (atributo as Attrib).Value.ToString();
                    if (CYMEMEX_HMI_ImgMngr.GetImgOrigen(imgToUse) == imgOrigen.imgFile)
                    {
                        if (homeSVG != null)
                        {
                            SVGManager.AddIMmg2SVG(homeSVG, imgToUse, idToShow, pos, hashCode, 0);
                            return true;
                        }
                    }
                    else
                    {
                        String idImgToUse;

                        idImgToUse = "";
                        if ((CYMEMEX_HMI_ImgMngr.GetImgRef(imgToUse, ref idImgToUse)) && (homeSVG != null))
                        {
                            SVGManager.AddUse2SVG(homeSVG, idToShow, pos, idImgToUse, hashCode, 0);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("InsertImageDataObjectIntoSVG - Exception : " + e.Message + "\r\n" + e.StackTrace + "");
                return false;
            }
            return false;
        }


        /// <summary>
        /// True when attrName is already in bindedAttrList; AddAttrib2BindedList below adds a name
        /// only when this membership test fails.
        /// </summary>
        public static bool IsAttribAlreadyBinded(HMIDataObject dataObj, String attrName)
        {
            if (dataObj.bindedAttrList.Contains(attrName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both ref strings are cleared first and then filled by SplitHMIDOReference; the reference
        /// counts as remote only when the page part comes back non-empty.
        /// </summary>
        public static bool IsRemoteRef(String reference, ref String ref2Page, ref String ref2HMIDO)
        {
            ref2Page = "";
            ref2HMIDO = "";
            CYMEMEX_HMI_Misc.SplitHMIDOReference(reference, ref ref2Page, ref ref2HMIDO);
            if (String.IsNullOrEmpty(ref2Page))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the name once; a name already present is left in place.
        /// </summary>
        public static void AddAttrib2BindedList(HMIDataObject dataObj, String attrName)
        {
            if (!dataObj.bindedAttrList.Contains(attrName))
            {
                dataObj.bindedAttrList.Add(attrName);
            }
        }

        /// <summary>
        /// Removes the name when present; an absent name is ignored.
        /// </summary>
        public static void RemoveAttrib2BindedList(HMIDataObject dataObj, String attrName)
        {
            if (dataObj.bindedAttrList.Contains(attrName))
            {
                dataObj.bindedAttrList.Remove(attrName);
            }
        }


        /// <summary>
        /// Creates a data object of the given stereotype under parent through
        /// DataOperators.AddDataUnit, which receives both attribute lists. An empty stereotype, or
        /// one missing from the parent's stereotype dictionary, is logged as critical and gives
        /// null; parent must be non-null because its ICF is read.
        /// </summary>
        public static HMIDataObject CreateDataObject(string stereotype, DataUnit parent, IList<AttribInfo> attribInfoList = null, IList<AttribInfo> attribNameOrZPathInfoList = null)
        {
            HMIDataObject retVal;
            retVal = null;

            if (string.IsNullOrEmpty(stereotype))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "Data object cannot be created: stereotype empty or null !! ");
                return null;
            }
            if (parent.ICF.Stereotypes.StereotypesDictionary.ContainsKey(stereotype))
            {
                retVal = (HMIDataObject)DataOperators.AddDataUnit(parent, stereotype, attribInfoList, attribNameOrZPathInfoList);
                if (retVal == null)
                {
                    return null;
                }
                // The stereotype id is stored on the new object after creation.
                retVal._stereotype = stereotype;
                // Under an SVG or SVGGroup the new Order is one above the highest Order in that
                // parent's list at this point; for example a highest order of 5 gives 6. Other
                // parents leave Order as AddDataUnit set it.
                if (parent is SVG)
                {
                    retVal.Order = 1 + HMIDataObjMngr.GetCurrentMaxHMIDataObjectOrder((parent as SVG).HMIDataObjectList);
                }
                else if (parent is SVGGroup)
                {
                    retVal.Order = 1 + HMIDataObjMngr.GetCurrentMaxHMIDataObjectOrder((parent as SVGGroup).HMIDataObjectList);
                }

            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "Data object cannot be created: stereotype= <" + stereotype + "> not found !! ");
            }

            return retVal;
        }

        /// <summary>
        /// Adds a ListComplexAttrib of the named stereotype as a child of hdo when hdo's stereotype
        /// dictionary knows that name; an empty name or an unknown stereotype is logged as
        /// critical.
        /// </summary>
        public static bool AddListComplexAttribByName(HMIDataObject hdo, String ListComplexAttribName)
        {
            if (String.IsNullOrEmpty(ListComplexAttribName))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "Data object cannot be created: stereotype empty or null !! ");
                return false;
            }
            if (hdo.ICF.Stereotypes.StereotypesDictionary.ContainsKey(ListComplexAttribName))
            {
                DataOperators.AddDataUnit(hdo, ListComplexAttribName, null, null);
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.DataInconsistence, "ListComplexAttrib cannot be created: stereotype <" + ListComplexAttribName + "> not found ");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Collects image references from the data objects into listRefs2ImageFiles, adding each
        /// once. Three sources are searched: attributes with stereotype tImage whose lowercased
        /// value GetInfoFromRef parses to a local image file; the IEDImage attribute of objects
        /// named SIPCOIED; and each attribute whose name ends in Image under objects named
        /// SIPCOHEADER, whose values are lowercased before being added.
        /// </summary>
        public static void GetImageFilesReferencesFromHDO(System.Collections.ObjectModel.ObservableCollection<Cymemex.Common.ICFDataManager.Models.HMIDataObject> dobj, System.Collections.Generic.List<string> listRefs2ImageFiles)
        {
            int i, j;
            string ZPathIterator = @"#.//Attrib[@stereotype='tImage']#";
            IEnumerable<IICFElement> imagesReferences;
            imgType tipo = default(imgType);
            imgOrigen origen = default(imgOrigen);
            string refFile = null;
            // An exception during the walk is logged through ThrowErrorDeveloper; references
            // gathered before it stay in the list.
            try
            {
                for (i = 0; i < dobj.Count; i++)
                {
                    imagesReferences = ZpathOperators.ZPathEvaluate(ZPathIterator, dobj[i]);
                    for (j = 0; j < imagesReferences.Count(); j++)
                    {
                        if ((CYMEMEX_HMI_ImgMngr.GetInfoFromRef(((imagesReferences.ElementAt(j) as Attrib).Value.ToString().ToLower()), out tipo, out origen, out refFile)) == true)//será el caso de los .png.. .jpg.. .gif..
                        {
                            if (((origen == imgOrigen.imgFile)) && (listRefs2ImageFiles.Contains(refFile) == false))//This is the case of local files...
                            {
                                listRefs2ImageFiles.Add(refFile);
                            }
                        }
                    }

                    //Image files search: IED Image reference as Attrib....
                    if (string.Compare(dobj[i].Name, "SIPCOIED", true) == 0)
                    {
                        imagesReferences = ZpathOperators.ZPathEvaluate(@"#.//Attrib[@name='IEDImage']#", dobj[i]);
                        for (j = 0; j < imagesReferences.Count(); j++)
                        {
                            String fileImage;
                            fileImage = (imagesReferences.ElementAt(j) as Attrib).Value.ToString().ToLower();
                            if ((listRefs2ImageFiles.Contains(fileImage)) == false)
                            {
                                listRefs2ImageFiles.Add(fileImage);
                            }
                        }
                    }

                    //Image files search: IED Header reference as ListComplexAttribute....
                    if (string.Compare(dobj[i].Name, "SIPCOHEADER", true) == 0)
                    {
                        imagesReferences = ZpathOperators.ZPathEvaluate(@"#.//Attrib#", dobj[i]);
                        for (j = 0; j < imagesReferences.Count(); j++)
                        {
                            if ((imagesReferences.ElementAt(j) as Attrib).Name.EndsWith("Image"))
                            {
                                String fileImage;
                                fileImage = (imagesReferences.ElementAt(j) as Attrib).Value.ToString().ToLower();
                                if ((listRefs2ImageFiles.Contains(fileImage)) == false)
                                {
                                    listRefs2ImageFiles.Add(fileImage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetImageFilesReferencesFromHDO - Exception : " + e.Message + "\n\r" + e.StackTrace + "");
            }
        }

        /// <summary>
        /// Resizable unless the Size list has a Resizable attribute whose value Misc.IsTrue
        /// rejects; a missing list or attribute means resizable.
        /// </summary>
        public static bool IsResizable(HMIDataObject dataObj)
        {
            ListComplexAttrib size = (ListComplexAttrib)HMIDataObjMngr.GetListComplexAttribByName(dataObj, "Size");
            if (size != null)
            {
                Attrib sizeResizable = (Attrib)HMIDataObjMngr.GetAttribByNameFromListComplexAttrib(size, "Resizable");
                if (sizeResizable != null)
                {
                    return Misc.IsTrue(sizeResizable.Value.ToString());
                }
            }

            return true;
        }

        //Actualmente solo se va a utilizar en el caso de linking attributes. Si se añade su uso en OTROS casos, valorar incluir su búsqueda en HMI
        public static List<Attrib> GetListLinkingAttribsFromHDO(SVG svg, ref List<Attrib> listAttribs_nulled, string startString = "", string endString = "")
        {
            // Gathers, across the page's data objects, the attributes whose value starts with %.
            // Attributes with a null or empty value go instead into listAttribs_nulled, created on
            // first use, so a caller passing null gets a list back only when such attributes
            // exist. A null page or object list gives an empty result.
            List<Attrib> retVal = new List<Attrib>();
            string ZPathIterator = @"#.//Attrib#";
            IEnumerable<IICFElement> attribs = null;
            if ((svg == null) || (svg.HMIDataObjectList == null))
            {
                return retVal;
            }
            for (int i = 0; i < svg.HMIDataObjectList.Count; i++)
            {
                attribs = ZpathOperators.ZPathEvaluate(ZPathIterator, svg.HMIDataObjectList[i]);
                if (attribs != null)
                {
                    for (int j = 0; j < attribs.Count(); j++)
                    {
                        if (attribs.ElementAt(j) is Attrib)
                        {
                            Attrib tmpAtt = attribs.ElementAt(j) as Attrib;

                            if (string.IsNullOrEmpty(tmpAtt._value) == true)
                            {
                                if (listAttribs_nulled == null)
                                {
                                    listAttribs_nulled = new List<Attrib>();
                                }
                                listAttribs_nulled.Add(tmpAtt);
                                continue;
                            }

                            string tmpVal = tmpAtt._value.ToString();
                            // startString and endString filter on the text after the %, and both
                            // must pass when both are given. Example: value %Bay1.Volt with
                            // startString Bay1 is kept, but adding endString Amp drops it; with
                            // neither filter every % value is kept.
                            if (tmpVal.StartsWith("%"))
                            {
                                bool addIt2List = true;
                                bool endIt2List = true;
                                if (string.IsNullOrEmpty(startString) && string.IsNullOrEmpty(endString))
                                {
                                    retVal.Add(tmpAtt);
                                    continue;
                                }
                                if (string.IsNullOrEmpty(startString) == false)
                                {
                                    if (tmpVal.Substring(1).StartsWith(startString) == false)
                                    {
                                        addIt2List = false;
                                    }
                                }
                                if (string.IsNullOrEmpty(endString) == false)
                                {
                                    if (tmpVal.Substring(1).EndsWith(endString) == false)
                                    {
                                        endIt2List = false;
                                    }
                                }
                                if (addIt2List && endIt2List)
                                {
                                    retVal.Add(attribs.ElementAt(j) as Attrib);
                                }
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the value of the first direct child named exactly Index, compared
        /// case-sensitively, or an empty string when there is none; that child must be an Attrib
        /// with a value.
        /// </summary>
        public static string GetAttributeIndexValue(DataUnit du)
        {
            for (int j = 0; j < du.getAllChildren.Count(); j++)
            {
                if (String.Compare(du.getAllChildren.ElementAt(j).Name, "Index") == 0)
                {
                    return (du.getAllChildren.ElementAt(j) as Attrib).Value.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Case-insensitive match on the bare Id; unlike GetHMIDataObjectWithThisID it strips no
        /// page prefix and does not accept a null page.
        /// </summary>
        public static HMIDataObject GetHMIDataObjectByID(SVG refSVG, string ID)
        {
            for (int i = 0; i < refSVG.HMIDataObjectList.Count(); i++)
            {
                if (String.Compare(ID, refSVG.HMIDataObjectList[i].Id, true) == 0)
                {
                    return refSVG.HMIDataObjectList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first drawing element on the page whose objId matches ID case-insensitively,
        /// skipping entries of other types; null when none matches.
        /// </summary>
        public static ElementoBaseDibujo GetElementoBaseDibujoByRefOBJ(SVG refSVG, string ID)
        {
            for (int i = 0; i < refSVG.svgListElements.Count; i++)
            {
                if ((refSVG.svgListElements[i] is ElementoBaseDibujo) && (String.Compare(ID, (refSVG.svgListElements[i] as ElementoBaseDibujo).objId, true) == 0))
                {
                    return refSVG.svgListElements[i] as ElementoBaseDibujo;
                }
            }
            return null;
        }

        /// <summary>
        /// Metodo para cuando se ha realizado una Edición masiva de datos...
        /// </summary>
        public static void UpdateButtonInfo(ElementoBaseDibujo button, string newName)
        {
            // Only groupNode elements are updated: the node's Name and the text of its first
            // textElement child both take newName, and any other element is left unchanged.
            if (button is groupNode)
            {
                (button as groupNode).Name = newName;
                for (int j = 0; j < (button as groupNode).nodeDesc.Count; j++)
                {
                    if ((button as groupNode).nodeDesc[j] is textElement)
                    {
                        ((button as groupNode).nodeDesc[j] as textElement).TextData = newName;
                        break;
                    }
                }
            }
        }
    }
}
