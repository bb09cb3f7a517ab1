/*
 * Rebuilds the SIPCO HMI data objects of an SVG group: one header object, one device object per
 * referenced unit, then sorted order and hierarchy. The existing objects are copied, cleared from
 * the group, and then reused where their IEDID matches; otherwise new objects are created through
 * DataOperators.AddDataUnit with the tSIPCOHEADER or tSIPCOIED stereotype. Device objects come
 * from the parent HMI's sipcoProp.routeIEDs z-path when it can be evaluated, and otherwise from
 * the relay IEDs in DataSource.ICF. All of this reads shared global state in DataSource.ICF, so
 * the stereotypes and IED list must be loaded before any update runs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class SIPCOMngr
    {
        /// <summary>
        /// Processes the sipco group of each SCU IED. The result is the AND of all group results,
        /// and because &amp;= does not short-circuit, every group is still processed after one
        /// fails. Returns true when ICF or its IED list is null.
        /// </summary>
        public static bool UpdateSIPCOHMIDataObjects()
        {
            bool retVal = true;
            if(DataSource.ICF != null && DataSource.ICF.IEDs != null)
            {
                foreach(var ied in DataSource.ICF.IEDs.Where((ied) => ied.IEDType == "SCU"))
                {
                    if(ied.HMI != null && ied.HMI.sipco != null)
                        retVal &= UpdateSIPCOHMIDataObjects(ied.HMI.sipco);
                }
            }
            return retVal;
        }
        public static bool UpdateSIPCOHMIDataObjects(SVGGroup LoadedGrp)
        {
            // The copy is taken before the clear so the previous objects stay available for reuse
            // by IEDID in the steps that follow.
            var oldHdoList = new ObservableCollection<HMIDataObject>(LoadedGrp.HMIDataObjectList);
            ClearSIPCOHMIDataObjects(LoadedGrp);
            return UpdateSIPCOHMIDataObjects(LoadedGrp, oldHdoList);
        }
        /// <summary>
        /// The stereotype check comes first. When it fails, nothing is rebuilt, but the
        /// single-argument overload has already cleared the group by then.
        /// </summary>
        public static bool UpdateSIPCOHMIDataObjects(SVGGroup LoadedGrp, ObservableCollection<HMIDataObject> oldHdoList)
        {
            if (!CheckSIPCOHMIDataObjectsStereotypes())
                return false;
            UpdateHeaderHMIDataObjectsList(LoadedGrp, oldHdoList);
            if (!UpdateIEDHMIDataObjectsListFromSIPCODef(LoadedGrp, oldHdoList))
                UpdateIEDHMIDataObjectsListFromIEDs(LoadedGrp, oldHdoList);
            // Sorting and hierarchy come last so they cover every object added by the header and
            // device steps.
            PutHMIDataObjectsInOrder(LoadedGrp);
            DataOperators.SetHierarchy(LoadedGrp);
            return true;
        }

        /// <summary>
        /// Returns true whenever the z-path yields a non-null result, even an empty one, so in that
        /// case no fallback to the ICF IEDs happens.
        /// </summary>
        private static bool UpdateIEDHMIDataObjectsListFromSIPCODef(SVGGroup LoadedGrp, ObservableCollection<HMIDataObject> oldHdoList)
        {
            if (LoadedGrp.Parent != null && LoadedGrp.Parent is HMI)
            {
                HMI parentHmi = LoadedGrp.Parent as HMI;
                if (parentHmi.sipcoProp == null)
                    return false;
                string routeIEDs = parentHmi.sipcoProp.routeIEDs;
                if (string.IsNullOrEmpty(routeIEDs))
                    return false;
                var idAtrib = parentHmi.sipcoProp.idAttrib;
                var line1Atrib = parentHmi.sipcoProp.line1Attrib;
                var line2Atrib = parentHmi.sipcoProp.line2Attrib;
                var refUnits = ZpathOperators.ZPathEvaluate(routeIEDs, LoadedGrp);
                if (refUnits != null)
                {
                    bool retVal = true;
                    for (int i = 0; i < refUnits.Count(); i++)
                    {
                        // Each unit is cast to Item, and all attributes nested at any depth
                        // beneath it are matched.
                        var attributes = (refUnits.ElementAt(i) as Item)
                            .GetAllChildrenDeep()
                            .Where(child => child is Attrib)
                            .Cast<Attrib>();
                        // A device object is created for every unit before matching.
                        // CheckIfHMIDataObjectAlreadyExists may then swap it for an older object.
                        HMIDataObject hdoIED = DataOperators.AddDataUnit(LoadedGrp, "tSIPCOIED", null, null) as HMIDataObject;
                        hdoIED.UpdateID();
                        for (int ii = 0; ii < attributes.Count(); ii++)
                        {
                            // Attribute ids are compared case-insensitively, and the first
                            // matching branch wins per attribute. ModelID and LocationID store a
                            // reference to the attribute, not its value.
                            if (!string.IsNullOrEmpty(idAtrib) && string.Compare(idAtrib, attributes.ElementAt(ii).Id, true) == 0)
                                CheckIfHMIDataObjectAlreadyExists(LoadedGrp, oldHdoList, hdoIED, attributes.ElementAt(ii), idAtrib);
                            else if (!string.IsNullOrEmpty(line1Atrib) && string.Compare(line1Atrib, attributes.ElementAt(ii).Id, true) == 0)
                            {
                                string refId = DataOperators.GetReferenceToElement(attributes.ElementAt(ii), LoadedGrp);
                                hdoIED.SetAttribValueByName("ModelID", refId, false);
                            }
                            else if (!string.IsNullOrEmpty(line2Atrib) && string.Compare(line2Atrib, attributes.ElementAt(ii).Id, true) == 0)
                            {
                                string refId = DataOperators.GetReferenceToElement(attributes.ElementAt(ii), LoadedGrp);
                                hdoIED.SetAttribValueByName("LocationID", refId, false);
                            }
                        }
                    }
                    return retVal;
                }
            }
            return false;
        }

        /// <summary>
        /// Only relay IEDs are handled. An old tSIPCOIED object whose IEDID equals the IED
        /// identifier (ignoring case) is reused; otherwise a new one is created. Always returns
        /// true.
        /// </summary>
        private static bool UpdateIEDHMIDataObjectsListFromIEDs(SVGGroup LoadedGrp, ObservableCollection<HMIDataObject> oldHdoList)
        {
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (DataOperators.IsRelay(ied))
                {
                    var isIEDAlreadyInserted = false;
                    for(int i = 0; i < oldHdoList.Count; i++)
                    {
                        if (string.Compare(oldHdoList[i].Stereotype, "tSIPCOIED", true) == 0)
                        {
                            string iedId = oldHdoList[i].GetAttribValueByName("IEDID");
                            if (!string.IsNullOrEmpty(iedId) && string.Compare(iedId, DataOperators.GetIEDIdentifier_FromIED(ied), true) == 0)
                            {
                                isIEDAlreadyInserted = true;
                                HMIDataObjMngr.AddHDO2SvgGroup(oldHdoList[i], LoadedGrp);
                                break;
                            }
                        }
                    }
                    if(!isIEDAlreadyInserted)
                    {
                        HMIDataObject hdoIED = DataOperators.AddDataUnit(LoadedGrp, "tSIPCOIED", null, null) as HMIDataObject;
                        hdoIED.UpdateID();
                        HMIDataObjMngr.AddHDO2SvgGroup(hdoIED, LoadedGrp);
                        // For an IED with Id R1 this gives %R1.Header.Info.IEDInfo.IEDidentifier%,
                        // a percent-wrapped reference that GetReferencedAttrib resolves later when
                        // sorting.
                        string iedId = "%$.Header.Info.IEDInfo.IEDidentifier%".Replace("$", ied.Id);
                        hdoIED.SetAttribValueByName("IEDID", iedId);
                        // ModelID holds the plain value of the IEDname attribute, or null when the
                        // IED has none.
                        string modelId = GetAttribValueFromIED(ied, "IEDname");
                        hdoIED.SetAttribValueByName("ModelID", modelId);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reuses the first old tSIPCOHEADER object and stops there; otherwise it creates one.
        /// Always returns true.
        /// </summary>
        private static bool UpdateHeaderHMIDataObjectsList(SVGGroup LoadedGrp, ObservableCollection<HMIDataObject> oldHdoList)
        {
            for (int i = 0; i < oldHdoList.Count; i++)
            {
                if (string.Compare(oldHdoList[i].Stereotype, "tSIPCOHEADER", true) == 0)
                {
                    lock (LoadedGrp)
                    {
                        HMIDataObjMngr.AddHDO2SvgGroup(oldHdoList[i], LoadedGrp);
                    }
                    return true;
                }
            }
            HMIDataObject hdoHeader = DataOperators.AddDataUnit(LoadedGrp, "tSIPCOHEADER", null, null) as HMIDataObject;
            hdoHeader.UpdateID();
            // Like the device path, the texts are skipped when the parent is not an HMI or has
            // no sipcoProp.
            var parentHmi = LoadedGrp.Parent as HMI;
            if (parentHmi == null || parentHmi.sipcoProp == null)
                return true;
            var refSCUModelAttrib = parentHmi.sipcoProp.refSCUModelAttrib;
            var refSCUNameAttrib = parentHmi.sipcoProp.refSCUNameAttrib;
            // Both names must be non-empty, otherwise neither text is set. The configured names
            // are stored as given.
            if (!string.IsNullOrEmpty(refSCUModelAttrib) && !string.IsNullOrEmpty(refSCUNameAttrib))
            {
                HMIDataObjMngr.SetAttribValueByName(hdoHeader, "TextoUCS_1", refSCUModelAttrib);
                HMIDataObjMngr.SetAttribValueByName(hdoHeader, "TextoUCS_2", refSCUNameAttrib);
            }
            return true;
        }
        /// <summary>
        /// Resolves the attribute to a reference string and compares it case-insensitively with
        /// each old object's IEDID. On a match, the fresh object is removed and the old one added
        /// in its place; otherwise the fresh object keeps the reference as its IEDID.
        /// </summary>
        private static void CheckIfHMIDataObjectAlreadyExists(SVGGroup LoadedGrp, ObservableCollection<HMIDataObject> oldHdoList, HMIDataObject testHMIDO, Attrib testAttrib, string ref2ID)
        {
            var finalRef2ID = DataOperators.GetReferenceToElement(testAttrib, LoadedGrp);
            for (int i = 0; i < oldHdoList.Count; i++)
            {
                if (string.Compare(HMIDataObjMngr.GetAttribValueByName(oldHdoList.ElementAt(i), "IEDID"), finalRef2ID, true) == 0)
                {
                    HMIDataObjMngr.RemoveHDOFromSvgGroup(testHMIDO, LoadedGrp);
                    HMIDataObjMngr.AddHDO2SvgGroup(oldHdoList.ElementAt(i), LoadedGrp);
                    return;
                }
            }
            testHMIDO.SetAttribValueByName("IEDID", finalRef2ID, true);
        }


        /// <summary>
        /// Copies the group's objects, clears the group, sorts the copy, numbers Order from 0 to
        /// n-1 in sorted order, and adds each object back.
        /// </summary>
        private static void PutHMIDataObjectsInOrder(SVGGroup svgGrp)
        {
            var newHdoList = new List<HMIDataObject>(svgGrp.HMIDataObjectList.ToList());
            ClearSIPCOHMIDataObjects(svgGrp);
            // List.Sort is not stable, so objects that compare equal, such as two non-device
            // objects, may change relative order.
            newHdoList.Sort(CompareHMIDataObjectByIdentifier);
            for (int i = 0; i < newHdoList.Count(); i++)
            {
                newHdoList[i].Order = i;
                lock (svgGrp)
                {
                    HMIDataObjMngr.AddHDO2SvgGroup(newHdoList[i], svgGrp);
                }
            }
        }
        /// <summary>
        /// Matching children are collected first and removed in a second pass, because removing
        /// while indexing would shift the remaining items and skip some.
        /// </summary>
        public static void ClearSIPCOHMIDataObjects(SVGGroup LoadedGrp)
        {
            List<object> aux = new List<object>();
            int count = LoadedGrp.getAllChildren.Count();
            for (int i = 0; i < count; i++)
            {
                if (LoadedGrp.getAllChildren[i] is HMIDataObject)
                {
                    aux.Add(LoadedGrp.getAllChildren[i]);
                }
                    
            }
            for (int i = 0; i < aux.Count; i++)
            {
                LoadedGrp.getAllChildren.Remove(aux[i] as DataUnit);
            }
            HMIDataObjMngr.ClearAllHDOFromSvgGroup(LoadedGrp);
        }

        /// <summary>
        /// Non-device objects sort after device objects and compare equal to each other. Device
        /// objects are ordered by their resolved IEDID.
        /// </summary>
        private static int CompareHMIDataObjectByIdentifier(HMIDataObject hdo1, HMIDataObject hdo2)
        {
            bool hdo1GIS = false;
            bool hdo2GIS = false;
            if (string.Compare(hdo1.Stereotype, "tSIPCOIED", StringComparison.CurrentCulture) == 0)
                hdo1GIS = true;
            if (string.Compare(hdo2.Stereotype, "tSIPCOIED", StringComparison.CurrentCulture) == 0)
                hdo2GIS = true;
            if (!hdo1GIS && !hdo2GIS)
                return 0;
            if (!hdo1GIS)
                return 1;
            if (!hdo2GIS)
                return -1;
            string id1 = hdo1.GetAttribValueByName("IEDID");
            GetReferencedAttrib(ref id1, hdo1);
            string id2 = hdo2.GetAttribValueByName("IEDID");
            GetReferencedAttrib(ref id2, hdo2);
            int v1 = 0;
            int v2 = 0;
            // Numeric order applies only when both ids parse. For 9 and 10 this returns -1,
            // whereas the string comparison below would place 10 first.
            if (CYMEMEX_HMI_Parse.GetInt(id1, ref v1) && CYMEMEX_HMI_Parse.GetInt(id2, ref v2))
            {
                if (v1 == v2)
                    return 0;
                else if (v1 > v2)
                    return 1;
                else
                    return -1;
            }
            // This fallback is a culture-sensitive string comparison of the resolved ids.
            return String.Compare(id1, id2);
        }

        /// <summary>
        /// Both stereotypes are required before any object can be created. A missing one is
        /// reported to the central error manager and stops the update.
        /// </summary>
        private static bool CheckSIPCOHMIDataObjectsStereotypes()
        {
            if (!DataSource.ICF.Stereotypes.StereotypesDictionary.ContainsKey("tSIPCOIED"))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Display, "CheckSIPCOHMIDataObjectsStereotypes: Stereotype <tSIPCOIED> not found", null);
                return false;
            }
            if (!DataSource.ICF.Stereotypes.StereotypesDictionary.ContainsKey("tSIPCOHEADER"))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Display, "CheckSIPCOHMIDataObjectsStereotypes: Stereotype <tSIPCOHEADER> not found", null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches the attribute Id exactly and case-sensitively, and returns the first match's
        /// value as a string, or null when there is none.
        /// </summary>
        public static string GetAttribValueFromIED(IED ied, string idAtr2find)
        {
            string retVal = null;
            var attribsOdIED = ied.Header.Info.GetAllChildrenDeep()
                            .Where(child => child is Attrib)
                            .Cast<Attrib>().Where((ng) => { return ng.Id == idAtr2find; });
            if(attribsOdIED != null && attribsOdIED.Count() > 0)
            {
                retVal = attribsOdIED.ElementAt(0).Value.ToString();
            }
            return retVal;
        }
        /// <summary>
        /// Resolution runs only on text wrapped in percent signs. An Attrib yields its value and an
        /// IED yields its Id, and the result is resolved again relative to that element until it is
        /// no longer a wrapped reference. Any other target leaves txt unchanged. txt must not be
        /// null.
        /// </summary>
        public static void GetReferencedAttrib(ref string txt, DataUnit refDataUnit)
        {
            if (txt.StartsWith("%") && txt.EndsWith("%"))
            {
                var refe = DataOperators.GetReferencedElement(txt, refDataUnit, false, true);
                if(refe is Attrib)
                {
                    txt = (refe as Attrib).Value.ToString();
                    GetReferencedAttrib(ref txt, refe);
                }
                else if(refe is IED)
                {
                    txt = (refe as IED).Id;
                    GetReferencedAttrib(ref txt, refe);
                }
            }
        }
    }
}
