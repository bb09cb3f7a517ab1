/*
 * Evaluates list and value functions of the logic build script against the element tree being
 * compiled (IED_compilandose). Each handler takes the call text and strips it to its arguments
 * with EntreParent. It splits them with SpecialSplitCSVParam and resolves element references
 * through GetIICFElementFromString or GetIICFElementListFromString. It then either stores a list
 * of elements in BuildRefList under a name and returns a count, or returns a computed value as a
 * string. Lists stored by one call are read back by later calls through BuildRefList.Get, so calls
 * that consume a list must run after the one that fills it. The list builders catch errors, log
 * them, clear UltimaOperFuncOK and return RESULT_FAIL, while the numeric helpers let exceptions
 * reach the caller.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Stores one element of type childType per distinct value of attribute param[3] found
        /// anywhere under the element in param[2], and returns how many distinct values there were.
        /// Example: VoltageLvl attributes valued 132, 132 and 66 give the list [132, 66], a count
        /// of "2", and two stored elements.
        /// </summary>
        private string HazGetListOfElementsWithDifValue(string s)
        {
            //s => GetListOfElementsWithDifValue($RefList = var, 	Bus,	$RefList(All Buses)‬,	VoltageLvl	)
            s = EntreParent(s);
            int elemCount = 0;

            try
            {
                string[] param = s.SpecialSplitCSVParam();
                // ObtValor(..., 0) is applied to the name, type and attribute arguments, while
                // param[2] goes to GetIICFElementFromString as written.
                string refListName = ObtValor(param[0], 0);
                string childType = ObtValor(param[1], 0);
                string attribName = ObtValor(param[3], 0);
                List<IICFElement> outList = new List<IICFElement>();

                // If the reference does not resolve to a DataUnit, the next call throws inside the
                // try, so the handler returns RESULT_FAIL.
                DataUnit dataUnitObject = GetIICFElementFromString(param[2],IED_compilandose) as DataUnit;
                List<string> listOfAttribAttribValues = dataUnitObject.GetAllChildrenDeep()
                    .OfType<Attrib>()
                    .Where(at=>at.Name == attribName)
                .Select(val => val._value).Distinct().ToList();

                if (listOfAttribAttribValues is null == false)
                {
                    elemCount = listOfAttribAttribValues.Count();
                    // childType must be a class name from the Models namespace of the
                    // Cymemex.Common.ICFDataManager assembly. The comparison below is on the exact
                    // runtime type, so subclasses do not match.
                    Type elem_type = Type.GetType("Cymemex.Common.ICFDataManager.Models." + childType + ",Cymemex.Common.ICFDataManager");
                    foreach (string attValue in listOfAttribAttribValues)
                    {                       
                        // For each value, this picks the first element of that type, in
                        // GetAllChildrenDeep order, with a direct Attrib of that name and value.
                        // First throws when none exists, and SingleOrDefault throws when one
                        // element has two such attributes; either way the handler returns
                        // RESULT_FAIL.
                        outList.Add(dataUnitObject.GetAllChildrenDeep().Where(el => el.GetType() == elem_type)
                            .First(it => it.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == attribName && at._value == attValue) != null)
                            );
                    }
                    BuildRefList.Set(refListName, outList);
                }
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetListOfElementsWithDifValue -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }


            return elemCount.ToString();
        }

        /// <summary>
        /// Stores the matching Attrib objects themselves, not their owners, as the reference list.
        /// Arguments are list name, source element, attribute name and value, and the result is the
        /// number of matches.
        /// </summary>
        private string HazGetListOfElementsWithAttribValue(string s)
        {
            //s => GetListOfElementsWithAttribValue($RefList = var , IEDClass, Description, Relé Principal#1)
            s = EntreParent(s);
            int elemCount = 0;

            try
            {
                string[] param = s.SpecialSplitCSVParam();
                string refListName = ObtValor(param[0], 0);
                string attribName = ObtValor(param[2], 0);
                string attribValue = ObtValor(param[3], 0);
                // Name and value are compared exactly, with no trimming or case folding.
                List<IICFElement> refList_elemList = (GetIICFElementFromString(param[1],IED_compilandose) as DataUnit)
                    .GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == attribName && at._value == attribValue).ToList<IICFElement>();

                if (refList_elemList is null == false)
                {
                    elemCount = refList_elemList.Count();
                    BuildRefList.Set(refListName, refList_elemList);
                }
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetListOfElementsWithAttribValue -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }


            return elemCount.ToString();
        }

        /// <summary>
        /// Arguments are list name, ancestor type, source element, attribute name and value. For
        /// each attribute matching the name and value, the element that DataOperators.GetParent
        /// returns for the requested type is added.
        /// </summary>
        private string HazGetListOfElementsWithChildAttribWithValue(string s)
        {
            //s => GetListOfElementsWithChildAttribWithValue($RefList = FatherList, 	Row,	Property, DataAttribute_B, 2)
            /*
            Devuelve una lista de los padres de hijos (childType) de tipo childType que tienen el atributo attribName y con valor attribvalue
            */
            s = EntreParent(s);
            int elemCount = 0;

            try
            {
                string[] param = s.SpecialSplitCSVParam();
                string refListName = ObtValor(param[0], 0);
                string childType = ObtValor(param[1], 0);
                string attribName = ObtValor(param[3], 0);
                string attribValue = ObtValor(param[4], 0);
                List<IICFElement> outList = new List<IICFElement>();

                List<IICFElement> refList_elemList = (GetIICFElementFromString(param[2],IED_compilandose) as DataUnit)
                    .GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == attribName && at._value == attribValue).ToList<IICFElement>();

                if (refList_elemList is null == false)
                {
                    // The count returned is the number of matching attributes. Two matches under
                    // the same owner add that owner twice, so the stored list can hold repeats.
                    elemCount = refList_elemList.Count();
                    Type elem_type = Type.GetType("Cymemex.Common.ICFDataManager.Models." + childType + ",Cymemex.Common.ICFDataManager");
                    // Each matching Attrib is handled here as a DataUnit when passed to GetParent.
                    foreach(DataUnit elem in refList_elemList)
                    {
                        DataUnit dataUnitObject = DataOperators.GetParent(elem, elem_type);
                        outList.Add(dataUnitObject);
                    }
                    BuildRefList.Set(refListName, outList);
                }
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetListOfElementsWithChildAttribWithValue -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }


            return elemCount.ToString();
        }

        /// <summary>
        /// Returns the value of attribute param[1] that occurs most often under the element in
        /// param[0]. It returns "" when GetDuplicates yields nothing.
        /// </summary>
        private string HazGetValueMostUsedInAttribList(string s)
        {
            //s => GetValueMostUsedInAttribList($Ld2PL1IEC-SIED, 	ExPToAddrSNTP‬)
            s = EntreParent(s);
            // Splitting and ObtValor run outside the try, so a missing argument throws to the
            // caller instead of returning RESULT_FAIL.
            string[] param = s.SpecialSplitCSVParam();
            string attribName = ObtValor(param[1], 0);

            List<string> attribValues_DuplicatesList = null;
            int maxRepetitions = 0;
            string bestValueName = string.Empty;

            try
            {
                DataUnit dataUnitObject = GetIICFElementFromString(param[0], IED_compilandose) as DataUnit;
                attribValues_DuplicatesList = dataUnitObject.GetAllChildrenDeep()
                    .OfType<Attrib>()
                    .Where(at => at.Name.Trim() == attribName.Trim())
                    .Select(val => val._value).GetDuplicates().ToList();

                // This early exit returns an empty string without logging or touching
                // UltimaOperFuncOK.
                if (!attribValues_DuplicatesList.Any()) return "";

                foreach (string attribValue in attribValues_DuplicatesList.Distinct())
                {
                    IEnumerable<Attrib> elemList =
                        dataUnitObject.GetAllChildrenDeep()
                        .OfType<Attrib>()
                        .Where(at => at.Name.Trim() == attribName.Trim() && at._value == attribValue);
                    // A strict comparison keeps the first value reached on a tie. Example: if "A"
                    // and "B" each occur 3 times and "A" comes first, "A" is returned.
                    if (elemList.Count() > maxRepetitions)
                    {
                        maxRepetitions = elemList.Count();
                        bestValueName = attribValue;
                    }
                }
            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetValueMostUsedInAttribList -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }

            return bestValueName;
        }

        /// <summary>
        /// Keeps the parents of attributes that match every Name = Value pair in the braces, stores
        /// them under the list name, and returns their count.
        /// </summary>
        private string HazGetListOfElementsWithAttribValues(string s)
        {
            //s => GetListOfElementsWithAttribValues($RefList = SwitchGearList,IEDClass,{Name = LD2/CSWI1.LocSta.stVal,SIID = REG670})
            s = EntreParent(s);
            int elemCount = 0;

            try
            {
                int indexKeyCarac = s.IndexOfAny("{".ToCharArray());
                string unikeys = "";
                if (indexKeyCarac > -1)  // The first "{" marks where the key list begins
                    //Example : $RefListValues("Prueba", Bus, {Name = ..., Voltage = ...})
                {
                    // The text before the brace holds the list name and the source element, and
                    // the trailing comma is dropped so the split gives exactly those two entries.
                    unikeys = s.Substring(0, indexKeyCarac).Trim();
                    if (unikeys.EndsWith(","))
                        unikeys = unikeys.Remove(unikeys.Length - 1);
                }

                string[] mainParams = unikeys.SpecialSplitCSVParam();
                // With no brace, indexKeyCarac is -1 and Substring throws, so the call ends in
                // RESULT_FAIL.
                string keysStr = s.Substring(indexKeyCarac).Trim();
                string refListName = ObtValor(mainParams[0], 0);
                string tipusFill = mainParams[1];
                DataUnit dataUnitObject = GetIICFElementFromString(tipusFill, IED_compilandose) as DataUnit;
                // An unresolved source returns "0" without storing any list.
                if (dataUnitObject == null) return "0";

                // Only the first brace group, ListaParam[0], is used. In each pair, .a is the
                // attribute name and .b is the required value.
                List<List<TextOperators.parString>> ListaParam = TextOperators.ObtListasParamLlaves(keysStr);
                List<IICFElement> refList_elemList = null;
                List<IICFElement> sameParamPropertiesCompleteList = new List<IICFElement>();

                for (int indexParam = 0; indexParam < ListaParam[0].Count(); indexParam++)
                {
                    refList_elemList =
                        dataUnitObject.GetAllChildrenDeep()
                        .OfType<Attrib>()
                        .Where(at => at.Name == ListaParam[0][indexParam].a && at._value is null == false && at._value == ListaParam[0][indexParam].b).ToList<IICFElement>();

                    sameParamPropertiesCompleteList.AddRange(refList_elemList);
                }

                List<IICFElement> samePropertiesList = new List<IICFElement>();
                List<IICFElement> samePropertiesList_onlyRepeated = new List<IICFElement>();

                if (sameParamPropertiesCompleteList != null)
                {
                    foreach (IICFElement el in sameParamPropertiesCompleteList)
                    {
                        // Each matching attribute is replaced by its Parent, so one parent appears
                        // once per matching attribute.
                        samePropertiesList.Add((el as DataUnit).Parent);
                    }

                    if (ListaParam[0].Count() == 1)  //Si estic seleccionant només una paraula clau la llista a retornar serà la mateixa que "samePropertiesList"
                    {
                        // With a single key, repeats are kept, so a parent with two matching
                        // attributes is stored twice.
                        samePropertiesList_onlyRepeated = samePropertiesList;
                    }
                    else //Si estic seleccionant més d'una paraula clau he d'agafar els elements comuns
                    {
                        // With several keys, a parent is kept once when it has a match for as many keys as given.
                        // Example: keys A, B, C and a parent matching only A and B is dropped.
                        samePropertiesList_onlyRepeated = samePropertiesList.GroupBy(el => el).Where(g => g.Count() >= ListaParam[0].Count()).Select(g => g.Key).ToList();
                    }

                }

                // The list is stored even when empty, which replaces any earlier list of that
                // name.
                elemCount = samePropertiesList_onlyRepeated.Count();
                BuildRefList.Set(refListName, samePropertiesList_onlyRepeated);

            }

            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - HazGetListOfElementsWithAttribValues -" + e.Message + " . Expresion : " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }


            return elemCount.ToString();
        }

        /// <summary>
        /// Returns the largest integer value of attribute param[0], taken from param[1]. This
        /// handler has no try block, so parse failures or missing attributes throw to the caller.
        /// </summary>
        private string HazGetMaxValue(string s)
        {
            //s =>  GetMaxValue(id,  IEDInst)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string elem_name = param[0];

            int max = -1;

            List<Attrib> values_attribList = new List<Attrib>();

            // For a $RefList argument, each listed element must have exactly one direct Attrib
            // with that name, or Single throws.
            if (param[1].StartsWith("$RefList"))
            {
                foreach (IICFElement el in GetIICFElementListFromString(param[1].Trim(),IED_compilandose))
                {
                    Attrib values_attribute = el.getAllChildren.OfType<Attrib>().Where(at => at.Name == elem_name).ToList().Single();
                    values_attribList.Add(values_attribute);
                }

                // Values are parsed with int.Parse, and Max on an empty list throws, so the
                // initial -1 is never returned.
                max = values_attribList.Select(val => int.Parse(val.Value.ToString())).Max();
            }
            else
            {
                // For a single element, the search covers all descendants, and every attribute
                // with that name counts.
                max = (GetIICFElementFromString(param[1],IED_compilandose) as DataUnit)
                    .GetAllChildrenDeep()
                    .OfType<Attrib>().Where(el => el.Name == elem_name)
                    .Select(val => int.Parse(val.Value.ToString())).Max();
            }

            return max.ToString();

        }

        /// <summary>
        /// Mirrors HazGetMaxValue but returns the smallest value.
        /// </summary>
        private string HazGetMinValue(string s)
        {
            //s => GetMinValue(id,  IEDInst)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string elem_name = param[0];
            int min = -1;

            List<Attrib> values_attribList = new List<Attrib>();

            if (param[1].StartsWith("$RefList"))
            {
                foreach (IICFElement el in GetIICFElementListFromString(param[1].Trim(),IED_compilandose))
                {
                    Attrib values_attribute = el.getAllChildren.OfType<Attrib>().Where(at => at.Name == elem_name).ToList().Single();
                    values_attribList.Add(values_attribute);
                }

                // Unlike the maximum, an empty reference list returns "-1" here instead of
                // throwing.
                if (values_attribList.Any())
                {
                    min = values_attribList.Select(val => int.Parse(val.Value.ToString())).Min();
                }
            }
            else
            {
                // On this path there is no empty check, so Min throws when no attribute has that
                // name.
                min = (GetIICFElementFromString(param[1],IED_compilandose) as DataUnit)
                    .GetAllChildrenDeep()
                    .OfType<Attrib>().Where(el => el.Name == elem_name)
                    .Select(val => int.Parse(val.Value.ToString())).Min();
            }

            return min.ToString();

        }

        /// <summary>
        /// Reads an existing list from BuildRefList by the name in param[1] and returns the largest
        /// integer value among its Attribs named param[0].
        /// </summary>
        private string HazGetMaxValueFromAttribList(string s)
        {
            //s => GetMaxValueFromAttribList(id, AttribList1)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string elem_name = param[0];
            int max = -1;

            // Cast throws if the stored list holds anything other than Attrib, and Max throws on
            // no matches.
            max = BuildRefList.Get(param[1]).Cast<Attrib>().Where(el => el.Name == elem_name).Select(val => int.Parse(val.Value.ToString())).Max();

            return max.ToString();

        }

        /// <summary>
        /// Counts the Attribs in the list named by param[2] whose name is param[0] and whose value
        /// text equals param[1].
        /// </summary>
        private string HazGetNumberOfElementsWithValueInAttribList(string s)
        {
            //s => GetNumberOfElementsWithValueInAttribList(id, "Prueba", AttribList1)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string elem_name = param[0];
            string elem_value = param[1];
            int count = 0;
            // The comparison is ordinal on Value.ToString(), so "05" and "5" do not match.
            count = BuildRefList.Get(param[2]).Cast<Attrib>().Count(el => el.Name == elem_name && el.Value.ToString() == elem_value);

            return count.ToString();
        }

        /// <summary>
        /// Sorts the Attrib list named by param[1] by integer value, stores the result under
        /// param[0], and returns the largest value. Example: values 7, 2 and 9 are stored as 2, 7,
        /// 9, and "9" is returned.
        /// </summary>
        private string HazOrderAttribListAccordingToValue(string s)
        {
            //s => OrderAttribListAccordingToValue(AttribList, MaxValue)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string AttribList_ORIGEN = param[0];
            string attribValue = "-1";
            List<IICFElement> refList_IntVar = null;
            List<IICFElement> selection_elemList = BuildRefList.Get(param[1].Trim());
            // A missing or empty source list leaves the destination unchanged and returns "-1".
            if (selection_elemList != null && selection_elemList.Any())
            {
                // OrderBy is a stable sort, so equal values keep their original relative order.
                refList_IntVar = selection_elemList.Cast<Attrib>().OrderBy(val => int.Parse(val.Value.ToString())).ToList<IICFElement>();
                attribValue = (refList_IntVar.Last() as Attrib).Value.ToString();
                BuildRefList.Set(AttribList_ORIGEN, refList_IntVar);
            }

            return attribValue;

        }

        /// <summary>
        /// Stores under param[0] a copy of the elements from param[1], ordered by attribute
        /// param[2], and always returns "".
        /// </summary>
        private string HazSortElementsInListByAttribValue(string s)
        {
            //s => SortElementsInListByAttribValue(refList_name_destin_var, IED/Line/Voltage Level/Bus, Voltage)
            s = EntreParent(s);
            string[] param = s.SpecialSplitCSVParam();
            string AttribList_ORIGEN = param[0];
            string attribName = param[2];

            if (param[1].StartsWith("$RefList("))
            {
                // ListCollectionView wraps a copy made by ToList, so sorting leaves the original
                // named list unchanged.
                ListCollectionView view = new ListCollectionView(BuildRefList.Get(param[1].Trim()).ToList());
                DataUnitChildAttribValueComparer usrCmp = new DataUnitChildAttribValueComparer(attribName);
                // The sort order comes from DataUnitChildAttribValueComparer, and enumerating the
                // view yields items in that order.
                view.CustomSort = usrCmp;

                List<IICFElement> newList = new List<IICFElement>();

                foreach (var item in view)
                {
                    newList.Add(item as IICFElement);
                }
                BuildRefList.Set(AttribList_ORIGEN, newList);

                return "";
            }

            // A non-list argument is resolved to one element and passed to
            // SortElementsInListByAttribValue. If it does not resolve, nothing is stored.
            IICFElement selection_elem = GetIICFElementFromString(param[1],IED_compilandose);
            if (selection_elem != null)
            {
                List<IICFElement> newList = SortElementsInListByAttribValue(selection_elem, attribName);
                BuildRefList.Set(AttribList_ORIGEN, newList);
            }
            return "";
        }
    }
}
