/*
 * Folds an IED's HMI screens into a 16-bit CRC, clones objects through an XML round trip, and
 * inserts SVG screens or SVG groups into an HMI tree. UpdateCRCWitchHMI walks each HMI collection
 * and hands every SVG to GetChecksumOfSVG. That method feeds data-object attributes, then drawing
 * elements in a fixed order, then the screen's own properties into the same ref CRC.
 * GetChecksumOfLayoutObject dispatches on element type and recurses into groups. The CRC is
 * updated in place, so the order of calls decides the final value. CloneAndInsert chains Clone and
 * Insert, and Insert gives the new object an id and parent before registering it and refreshing
 * hierarchy and stereotype models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.TracerScreen;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class Misc
    {
        #region is[whatever]

        /// <summary>
        /// Matches the value, ignoring case, against a fixed set of affirmative words and "1". For
        /// example, "YES" and "Sí" give true, while "no", "0" and " yes" with a leading space give
        /// false.
        /// </summary>
        public static bool IsTrue(string val)
        {
            // A null or empty value counts as false before any comparison runs.
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            if (string.Compare("yes", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("si", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("sí", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("true", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("verdad", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("on", val, true) == 0)
            {
                return true;
            }

            if (string.Compare("1", val, true) == 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Updates _CRC in place and never resets it, so the caller supplies the starting value.
        /// The visit order below (SVGs, SLD list, diagram SVGs, panels, diagrams as a group, sipco)
        /// is part of the result.
        /// </summary>
        public static void UpdateCRCWitchHMI(IED UnIED, ref UInt16 _CRC)
        {

            // A null IED or a null HMI leaves _CRC unchanged. Each sub-collection is checked
            // separately, so a missing one is simply skipped.
            if (UnIED != null && UnIED.HMI != null)
            {
                // SVGs
                if (UnIED.HMI.SVGs != null)
                {
                    for (int i = 0; i < UnIED.HMI.SVGs.Count; i++)
                    {
                        Misc.GetChecksumOfSVG(UnIED.HMI.SVGs[i], ref _CRC, UnIED);
                    }
                }

                //SLDList
                if (UnIED.HMI.SLDList != null)
                {
                    if (UnIED.HMI.SLDList.SLDs != null)
                    {
                        for (int i = 0; i < UnIED.HMI.SLDList.SLDs.Count; i++)
                        {
                            GetChecksumOfSVGGroup(UnIED.HMI.SLDList.SLDs[i], ref _CRC, UnIED);
                        }
                    }
                }

                //graphicalDiagrams
                if (UnIED.HMI.graphicalDiagrams != null)
                {
                    // graphicalDiagrams is visited here and again below as a group, so its SVGs
                    // are fed into the CRC on both passes. Removing either pass changes the value.
                    if (UnIED.HMI.graphicalDiagrams.SVGs != null)
                    {
                        for (int i = 0; i < UnIED.HMI.graphicalDiagrams.SVGs.Count; i++)
                        {
                            GetChecksumOfSVG(UnIED.HMI.graphicalDiagrams.SVGs[i], ref _CRC, UnIED);
                        }
                    }
                }

                // panels
                if (UnIED.HMI.panels != null)
                {
                    GetChecksumOfSVGGroup(UnIED.HMI.panels, ref _CRC, UnIED);
                }

                //graphicalDiagrams
                if (UnIED.HMI.graphicalDiagrams != null)
                {
                    GetChecksumOfSVGGroup(UnIED.HMI.graphicalDiagrams, ref _CRC, UnIED);
                }

                //sipco
                if (UnIED.HMI.sipco != null)
                {
                    GetChecksumOfSVGGroup(UnIED.HMI.sipco, ref _CRC, UnIED);
                }
            }
        }

        /// <summary>
        /// Has no null check of its own, so callers test the group before calling. parentIED is
        /// passed on to supply the HMI for SVGs whose getHMI returns null.
        /// </summary>
        public static void GetChecksumOfSVGGroup(SVGGroup sld2Process, ref UInt16 _CRC, IED parentIED = null)
        {
            for (int i = 0; i < sld2Process.SVGs.Count; i++)
            {
                Misc.GetChecksumOfSVG(sld2Process.SVGs[i], ref _CRC, parentIED);
            }
            return;
        }

        /// <summary>
        /// Resolves the HMI from the SVG first and falls back to parentIED.HMI. IEDName then stays
        /// "" when neither is found, or takes the HMI's Id otherwise.
        /// </summary>
        public static void GetChecksumOfSVG(SVG svg2Process, ref UInt16 _CRC, IED parentIED = null)
        {
            var parentHMI = svg2Process.getHMI();
            string IEDName = "";

            if (parentHMI == null && parentIED != null)
            {
                parentHMI = parentIED.HMI;
            }

            if (parentHMI != null)
            {
                IEDName = parentHMI.Id;
            }

            if (IEDName != null)
            {
                if (svg2Process.HMIDataObjectList != null)
                {
                    // The call inside does not use k, so with three data objects the same call
                    // runs three times, and each run changes _CRC again.
                    for (int k = 0; k < svg2Process.HMIDataObjectList.Count(); k++)
                    {
                        Checksum.GetCRCBuscaAttribValkindSet(svg2Process, IEDName, ref _CRC);

                    }

                }
            }

            if (svg2Process.svgListElements != null)
                if (svg2Process.svgListElements.Count > 0)
                {
                    // Builds a fixed order so that the CRC does not depend on list order. First
                    // come use elements without objId, in their original order, then use elements
                    // sorted by objId, then lines, then other drawing elements sorted by objId.
                    ArrayList svgListElements = new ArrayList();


                    // Puestos al principio de la lista
                    List<useElement> ElementosNoOrdenables = svg2Process.svgListElements.OfType<useElement>().Where(useEl => useEl.objId == null).ToList();
                    for (int i = 0; i < ElementosNoOrdenables.Count; i++)
                    {
                        svgListElements.Add(ElementosNoOrdenables[i]);
                    }

                    // Preparamos listas orenadas para añadirlas a la lista definitva

                    List<useElement> useElements = svg2Process.svgListElements.OfType<useElement>().Where(useEl => useEl.objId != null).OrderBy(x => x.objId).ToList();
                    for (int i = 0; i < useElements.Count; i++)
                    {
                        svgListElements.Add(useElements[i]);
                    }

                    // The second OrderBy becomes the primary key and, being stable, keeps the _X1
                    // order for ties. For example, (x5,y1), (x2,y1), (x0,y0) becomes (x0,y0),
                    // (x2,y1), (x5,y1).
                    List<lineElement> lineElementList = svg2Process.svgListElements.OfType<lineElement>().OrderBy(useEl => useEl._X1).OrderBy(y => y._Y1).ToList();
                    for (int i = 0; i < lineElementList.Count; i++)
                    {
                        svgListElements.Add(lineElementList[i]);
                    }

                    // An element that matches more than one of these queries is appended once for
                    // each match.
                    List<ElementoBaseDibujo> elementList2 = svg2Process.svgListElements.OfType<ElementoBaseDibujo>().Where(useEl => useEl.objId != null).OrderBy(x => x.objId).ToList();
                    for (int i = 0; i < elementList2.Count; i++)
                    {
                        svgListElements.Add(elementList2[i]);
                    }

                    for (int i = 0; i < svgListElements.Count; i++)
                    {
                        Misc.GetChecksumOfLayoutObject(svgListElements[i], ref _CRC);
                    }
                }

            // Screen-level properties are folded in after the elements, in this exact order, so
            // reordering these lines changes the CRC.
            Checksum.OperacionCRC(svg2Process._Width, ref _CRC);
            Checksum.OperacionCRC(svg2Process._Height, ref _CRC);
            Checksum.OperacionCRC(svg2Process._Version, ref _CRC);
            Checksum.OperacionCRC(svg2Process._screenType, ref _CRC);
            Checksum.OperacionCRC(svg2Process._enabled, ref _CRC);
            Checksum.OperacionCRC(svg2Process.Name, ref _CRC);
            Checksum.OperacionCRC(svg2Process._desc, ref _CRC);
            // Null link lists contribute nothing. Otherwise entries are folded in list order.
            if (svg2Process.linkingPagesList != null)
            {
                for (int i = 0; i < svg2Process.linkingPagesList.Count; i++)
                {
                    Checksum.OperacionCRC(svg2Process.linkingPagesList[i], ref _CRC);
                }
            }
            if (svg2Process.linkedPosList != null)
            {
                for (int i = 0; i < svg2Process.linkedPosList.Count; i++)
                {
                    Checksum.OperacionCRC(svg2Process.linkedPosList[i], ref _CRC);
                }
            }
        }

        #endregion

        #region New Alark Layout View



        /// <summary>
        /// Dispatches through an is-chain where the first matching type wins. If a listed type
        /// derives from one listed later, the earlier branch handles it. Defs adds nothing, and
        /// unknown types are logged while currentCRC stays unchanged.
        /// </summary>
        public static void GetChecksumOfLayoutObject(object do2Process, ref UInt16 currentCRC)
        {
            #region Layout

            if (do2Process is lineElement)
            {
                (do2Process as lineElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is rectElement)
            {
                (do2Process as rectElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is eliElement)
            {
                (do2Process as eliElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is circleElement)
            {
                (do2Process as circleElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is imgElement)
            {
                (do2Process as imgElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is textElement)
            {
                (do2Process as textElement).SetCheckSum(ref currentCRC);

            }
            else if (do2Process is pathElement)
            {
                (do2Process as pathElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is polylineElement)
            {
                (do2Process as polylineElement).SetCheckSum(ref currentCRC);
            }
            else if (do2Process is polygonElement)
            {
                (do2Process as polygonElement).SetCheckSum(ref currentCRC);
            }

            else if (do2Process is useElement)
            {
                (do2Process as useElement).SetCheckSum(ref currentCRC);
            }

            else if (do2Process is Defs)
            {

            }
            else if (do2Process is groupNode)
            {
                (do2Process as groupNode).SetCheckSum(ref currentCRC);
                // The group's own values go in before its children, and the recursion covers
                // nested groups at any depth in nodeDesc order.
                for (int i = 0; i < (do2Process as groupNode).nodeDesc.Count; i++)
                {
                    GetChecksumOfLayoutObject((do2Process as groupNode).nodeDesc[i], ref currentCRC);
                }
            }

            else
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "Object not identified: " + do2Process.GetType().ToString(), null);
            }

            #endregion
        }


        #endregion New Alark Layout View



        /// <summary>
        /// Makes a deep copy by serializing to an XML node and deserializing into the same runtime
        /// type, so only state that serializes survives. Any exception is swallowed and null is
        /// returned, which callers must treat as failure.
        /// </summary>
        public static object Clone(object obj2bcloned)
        {

            object new_obj = null;
            try
            {
                new_obj = XML_basics.DeSerializeXmlNodeToObject(XML_basics.SerializeObjectToXmlNode(obj2bcloned), obj2bcloned.GetType());
            }
            catch
            {
            }
            return new_obj;
        }

        /// <summary>
        /// Accepts three combinations: SVG into an HMI, SVG into an SVGGroup, and SVGGroup into an
        /// SLDsList. On success it returns true. Other combinations and null arguments log an error
        /// and return false.
        /// </summary>
        public static bool Insert(object newObj, object newParent)
        {
            if (newObj == null || newParent == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "Insert: newObj and newParent cannot be null", null);
                return false;
            }

            if (newObj is SVG)
            {
                if (newParent is HMI)
                {

                    (newObj as SVG).Id = (newParent as HMI).GetUniqueID("SVG");
                    (newObj as SVG).Parent = newParent as HMI;

                    // The id comes from the HMI's GetUniqueID with an "SVG" prefix and is set
                    // before the object is added. The hierarchy and stereotype refresh afterwards
                    // covers the whole HMI.
                    HMIDataObjMngr.AddSVG2HMI(newObj as SVG, (newParent as HMI));

                    //even though this function sets the parent of the childs, we set the parent of the new object way early to make sure it gets id'ed if one is missing. 
                    DataOperators.SetHierarchy(newParent as HMI);
                    DataOperators.SetStereotypeModels(newParent as HMI);

                    return true;
                }
                else if (newParent is SVGGroup)
                {
                    // The group's HMI is either its direct Parent or, in the else branch, the
                    // Parent of an SLDsList. The cast there assumes that shape.
                    if ((newParent as SVGGroup).Parent is HMI)
                    {
                        (newObj as SVG).Id = ((newParent as SVGGroup).Parent as HMI).GetUniqueID("SVG");
                    }
                    else
                    {
                        (newObj as SVG).Id = (((newParent as SVGGroup).Parent as SLDsList).Parent as HMI).GetUniqueID("SVG");
                    }
                        
                    (newObj as SVG).Parent = newParent as SVGGroup;

                    HMIDataObjMngr.AddSVG2SvgGroup(newObj as SVG, (newParent as SVGGroup));
                    // Here the refresh starts at the group rather than at the HMI.
                    DataOperators.SetHierarchy(newParent as DataUnit);
                    DataOperators.SetStereotypeModels(newParent as DataUnit);
                    return true;
                }
                else
                {
                    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "Insert: unhandled type " + newParent.GetType().ToString() + " for SVG", null);
                    return false;
                }
            }
            else if (newObj is SVGGroup)
            {
                if (newParent is SLDsList)
                {
                    (newObj as SVGGroup).ID = ((newParent as SLDsList).Parent as HMI).GetUniqueID("SLDiagram");
                    (newObj as SVGGroup).Parent = newParent as SLDsList;
                    // newParent is an SLDsList here, whose Parent is the HMI.
                    lock (newParent as SLDsList)
                    {
                        // Locks the list instance, so only one thread at a time runs this add for
                        // a given list among code that locks the same object. The object is added
                        // to the HMI's SLDList reached through newParent's Parent.
                        HMIDataObjMngr.AddSLDiagram2SLDList(newObj as SLDiagram, (((newParent as SLDsList).Parent as HMI).SLDList));
                    }
                    DataOperators.SetHierarchy((newParent as SLDsList).Parent as HMI);
                    DataOperators.SetStereotypeModels((newParent as SLDsList).Parent as HMI);
                    return true;
                }
                else
                {
                    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "Insert: unhandled type " + newParent.GetType().ToString() + " for SVGGroup", null);
                    return false;
                }
            }
            else
            {
                // The message names the parent's type even though it is the new object's type that
                // was not matched.
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.None, "Insert: unhandled type " + newParent.GetType().ToString(), null);
                return false;
            }

        }

        /// <summary>
        /// newObj holds the clone even when Insert returns false. False means either the clone
        /// failed, leaving newObj null, or the insertion was rejected.
        /// </summary>
        public static bool CloneAndInsert(object obj2bclonned, object newParent, out object newObj)
        {
            newObj = Clone(obj2bclonned);
            if (newObj == null)
            {
                return false;
            }
            return Insert(newObj, newParent);
        }

        /// <summary>
        /// Read-only view of an Attrib for binding. Name returns "" when no Attrib was given.
        /// </summary>
        public class EmptyDataInfodd : INotifyPropertyChanged
        {
            private Attrib _refAttrib;
            public string Name
            {
                get
                {
                    if (_refAttrib != null)
                    {
                        return _refAttrib.Name;
                    }
                    return "";
                }
                // The setter discards the value, so writes through a binding have no effect.
                set { }
            }
            public EmptyDataInfodd(Attrib attr)
            {
                _refAttrib = attr;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void RaisePropertyChanged(string propName)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    } //class Misc

}
