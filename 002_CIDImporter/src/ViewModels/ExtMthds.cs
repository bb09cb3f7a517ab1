using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace CIDImporter.ViewModels
{
    public static class ExtMthds
    {
        public static bool IsStruct(this tAbstractDataAttribute da) => Consts.StructDAbTypes.Contains(da.bType);
        /// <summary>
        /// This method is used to get the value of a  given path. It can be tDA or DAI
        /// </summary>
        /// <param name="dovm">Component hosting the path</param>
        /// <param name="path">tDA name or DAI name or instance path eg : OperTmms.stVal or OperTmms.q</param>
        /// <returns>value of the dai or da</returns>
        public static string GetDAIOrDAValueinPath(this DOVM dovm, string path)
        {
            //Path to DO could be a one name or sequence of names eg :BlkOpn or BlkCls.stVal 
            //Path to DO could be sequence of DOI name
            string[] paths = path.Split('.');
            int pathCount = paths.Count();
            //if count=1, it is a path using a DA name, else it is using DOI names (ie branches)
            // -> return value
            try
            {
                tDAI tdai;
                tDOType tdot = dovm.Model;
                string valueStr = null;
                //For DAI
                if (pathCount == 1)
                {
                    // When the view model has no tDOI, the DAIs are read from its tSDI (tSDI derives from tDOI).
                    tdai = (dovm.tDOI == null ? dovm.tSDI.DAI : dovm.tDOI.DAI).SingleOrDefault(dai => dai.name == paths[0]);
                }
                //For Path to DA
                else
                {
                    tSDI tsdi = (dovm.tDOI == null ? dovm.tSDI.SDI : dovm.tDOI.SDI).Single(sdi => sdi.name == paths[0]);
                    // A missing intermediate SDI makes tsdi null, and the next lookup throws into
                    // the catch.
                    for (int i = 1; i < pathCount - 1; i++) tsdi = tsdi.SDI.SingleOrDefault(sdi => sdi.name == paths[i]);
                    tdai = (tsdi).DAI.SingleOrDefault(dai => dai.name == paths.Last());
                }
                // An empty instance value falls back to the template default below. A missing DAI
                // gives a null here, which ends in the warning and a null result.
                valueStr = tdai.GetValue();
                if (!string.IsNullOrEmpty(valueStr)) return valueStr;
                //else look in the template for da 
                if (pathCount == 1)
                {
                    valueStr = tdot.Items.OfType<tDA>().Single(d => d.name == paths[0]).GetValue();
                }
                else
                {
                    int i = 0;
                    tSDO tsdo;
                    //follow the SDOs of the path down to the DO type holding the DA
                    while ((tsdo = tdot.Items.OfType<tSDO>().SingleOrDefault(d => d.name == paths[i])) != null)
                    {
                        // Each SDO step switches to the DO type it refers to, so the leftover
                        // names are resolved against the innermost DO type as a DA path.
                        tdot = MainViewModel.SCL.DataTypeTemplates.DOType.Single(dot => dot.id == tsdo.type);
                        i++;
                    }
                    // The names not consumed as SDOs form the DA path, e.g. paths
                    // {"A","B","stVal"} with one SDO step gives "B.stVal".
                    string daPath = string.Join(".", paths, i, pathCount - i);
                    valueStr = tdot.GetDA(MainViewModel.SCL.DataTypeTemplates, daPath).GetValue();
                }
                return valueStr;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowWarning("Error getting value of DAI '" + path + "' in '" + dovm.FCDAPath + "'");
                return null;
            }
        }
        /// <summary>
        /// Only two-level paths are resolved: the first name is a DA of the DO type and the second
        /// a BDA whose type names the enum. Anything else returns null.
        /// </summary>
        public static tEnumType GetEnumType(this DOVM dovm, string path)
        {
            //Path to DO could be a one name or sequence of names eg :BlkOpn or BlkCls.stVal 
            //Path to DO could be sequence of DOI name
            string[] paths = path.Split('.');
            //*****For UNITS
            tDA unitsDA = dovm.Model.Items.OfType<tDA>().SingleOrDefault(it => it.name == paths[0]);
            if (unitsDA != null)
            {
                tDAType siUnit = MainViewModel.SCL.DataTypeTemplates.DAType.SingleOrDefault(d => d.id == unitsDA.type);
                if (siUnit != null)
                {
                    // A path with a single name throws here, because paths[1] does not exist.
                    tBDA siUnitBDA = siUnit.BDA.SingleOrDefault(bda => bda.name == paths[1]);
                    if (siUnitBDA != null)
                        return MainViewModel.SCL.DataTypeTemplates.EnumType.SingleOrDefault(en => en.id == siUnitBDA.type);
                }
            }
            return null;
        }
        public static string GetPosition(this DAVM davm, bool noParent = false)
        {
            string pos = string.Empty;
            // Walks upward from the leaf, prepending each BDA index, so the outermost struct index
            // ends up first in the string.
            for (DAVM davmParent = davm.Parent as DAVM; davmParent != null; davmParent = davm.Parent as DAVM)
            {
                //for structured DA position is its index in the struct
                int position = Array.IndexOf(davmParent.DAType.BDA, davm.Model as tBDA);
                pos = "," + position + pos;
                davm = davmParent;
            }
            //from last davm, DA, eg: stVal---> 6, ==> after doParent get position also
            int posDa = 0;
            // Top-level DA only: its position comes from the owning DO, so the result is "<DA
            // index>,<BDA index>,...", e.g. "6,2,0". With noParent the DA index is left as 0.
            if (!noParent) posDa = (davm.Parent as DOVM).GetPosition(davm.Model as tDA);
            return posDa + pos;
        }
        public static int GetPosition(this DOVM doParent, tDA da)
        {
            int i = 0;
            foreach (tUnNaming item in doParent.Model.Items)
            {
                //in DA
                if (item is tDA ida)
                {
                    // Counting stops at the target DA, so the result is the number of counted
                    // items before it. If the DA is not among the items, the total count is
                    // returned.
                    if (da == ida) break;
                    //if not FC in list continue
                    if (doParent.AllowedFCs.Contains(ida.fc)) i++;
                    continue;
                }
                //NO tDA, is a SDO
                tSDO isdo = item as tSDO;
                //if SDO, IF FC in list add i if there is at least on DA data
                if (doParent.SDOs.FirstOrDefault(sdo => sdo.Name == isdo.name)?.ContainsFCValidData == true) i++;
            }
            return i;
        }

        /// <summary>
        /// Flattens struct DAs recursively, so only leaf attributes are returned, in depth-first
        /// order.
        /// </summary>
        public static List<DAVM> GetData(this IEnumerable<DAVM> das)
        {
            List<DAVM> listData = new List<DAVM>();
            foreach (DAVM item in das)
            {
                if (item.Model.IsStruct())
                    listData.AddRange(item.BDAs.GetData());
                else
                    listData.Add(item);
            }
            return listData;
        }
        public static List<DAVM> GetData(this DOVM doVM)
        {
            // The DO's own allowed leaf DAs come first, then those of its SDOs, recursively.
            List<DAVM> listData = doVM.AllowedDAs.GetData().ToList();
            foreach (DOVM sdo in doVM.SDOs)
            {
                listData.AddRange(sdo.GetData());
            }
            return listData;
        }

        /// <summary>
        /// In the CPT for each enumarate, remove all signals that are in the ICF (mapped alone to signal in ICF, or all signal values of mappings) 
        /// </summary>
        public static void RemoveSignalsInCPT(this IEnumerable<DAVM> das)
        {
            foreach (DAVM da in das)
            {
                List<DAIValue> signalsInICF = da.ValuesForDai.Where(val => val.SignalInICF != null).ToList();
                //Remove signals in CPT
                signalsInICF.ForEach(val => DataOperators.RemoveDataUnit(val.SignalInICF));
                //Remove orcat mappings if with Signal in CPT
                signalsInICF.SelectMany(val => val.OrCatValues).Where(orc => orc.SignalInICF != null).ForEach(val => DataOperators.RemoveDataUnit(val.SignalInICF));
            }
        }
        /// <summary>
        /// In the CPT for each FCDA with a Signal into ICF, remove its signal and all his data
        /// </summary>
        public static void RemoveFCDAinCPT(this FCDAVM fcdaVM)
        {
            DataOperators.RemoveDataUnit(fcdaVM.FCDAInICF);
            // Signals are removed only for DAs that no selected FCDA still uses, so shared data
            // stays mapped.
            fcdaVM.PointedDO.GetData().Where(da => da.FcdasUsingThis.All(fcda => fcda.IsSelected != true)).RemoveSignalsInCPT();
        }
    }
}
