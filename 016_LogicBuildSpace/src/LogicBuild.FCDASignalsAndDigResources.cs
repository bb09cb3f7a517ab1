/*
 * Script-level helper functions for the logic build: each Haz method takes its raw argument text,
 * strips the parentheses with EntreParent, splits it with SpecialSplitCSVParam, and returns the
 * text to put in the output, often empty. The sort helpers store ordered element lists in
 * BuildRefList under a given name. The FCDA helpers write Tag values on the Items of resource
 * groups taken from BuildMetaRef; "O" entries are parked in FCDAorigins_ISC_InfoList, and
 * HazReevaluateOriginsInFCDA must run later, once the tags they read have been written. The CFP
 * helpers count and print digital signals of the IED being built (IED_compilandose) and record the
 * count in BuildMetaVar. stopwatch is shared by the timing helpers and GetModifiedDigSig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.Modularity;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        #region Utility Function

        /// <summary>
        /// Arguments are target list name, source, and attribute to sort by. The result is only
        /// stored in BuildRefList; the returned empty string adds no output.
        /// </summary>
        private string HazSortElementsInListByAttribVal_Ext(string s)
        {
            s = EntreParent(s);

            string[] aux1List = s.SpecialSplitCSVParam();
            string nombreLista = aux1List[0];
            string attribValForSorting = aux1List[2];
            // A source that is itself a stored reference list is sorted through a
            // ListCollectionView: enumerating the view yields the items in CustomSort order, and
            // they are copied into a new list saved under the target name.
            if (aux1List[1].StartsWith("$RefList("))
            {
                ListCollectionView ListaCview = new ListCollectionView(BuildRefList.Get(aux1List[1].Trim()).ToList());
                DataUnitChildAttribValueComparer cymemexDescComparer = new DataUnitChildAttribValueComparer(attribValForSorting);
                ListaCview.CustomSort = cymemexDescComparer;

                List<IICFElement> sortList = new List<IICFElement>();
                foreach (var item in ListaCview)
                {
                    sortList.Add(item as IICFElement);
                }

                BuildRefList.Set(nombreLista, sortList);
                return ("");
            }

            // Any other source is resolved to an element; if it cannot be resolved, the target
            // list is left as it was.
            IICFElement iICFElement_aux = GetIICFElementFromString(aux1List[1], IED_compilandose);
            if (iICFElement_aux != null)
            {
                List<IICFElement> sortList = SortElementsInListByAttribValue(iICFElement_aux, attribValForSorting);
                BuildRefList.Set(nombreLista, sortList);
            }
            return ("");
        }

        /// <summary>
        /// $SortElementsInListByAttrib($RefList AllUnitTag,$ICFElement(IED/DatSet/IED.LLN0$DataSet/ Relays[0]/Functions[0]],order$ /*desc,intID*/ ) $
        /// Sorts the children of an element by order, description or intID.
        /// </summary>
        /// <param name="s">contains chain of characters refList.Element Attribute order/desc/intID</param>
        /// <returns></returns>
        private string HazSortElementsInListByAttribXml(string s)
        {
            s = EntreParent(s);
            string[] aux1List = s.SpecialSplitCSVParam();
            string nombreLista = aux1List[0];
            string attribValForSorting = aux1List[2];
            IICFElement iICFElement_aux = GetIICFElementFromString(aux1List[1], IED_compilandose);
            if (iICFElement_aux != null)
            {
                // Any key other than these three leaves the target list unchanged. The "desc" and
                // "intID" branches cast every child to DataUnit or DOI, so one child of another
                // type throws an InvalidCastException.
                switch (attribValForSorting)
                {
                    case "order":
                        BuildRefList.Set(nombreLista, iICFElement_aux.getAllChildren.Cast<IICFElement>().OrderBy((IICFElement node) => node.Order).ToList());
                        break;
                    case "desc":
                        // The natural comparer orders embedded numbers by value, so "Relay2" comes
                        // before "Relay10".
                        IEnumerable<IICFElement> res = iICFElement_aux.getAllChildren.Cast<DataUnit>().OrderBy((DataUnit node) => node.Desc, new Cymemex.Common.Infrastructure.IComparers.NaturalStringComparer()).ToList().Cast<IICFElement>();
                        BuildRefList.Set(nombreLista, res.Cast<IICFElement>().ToList());
                        break;
                    case "intID":
                        IEnumerable<IICFElement> result = iICFElement_aux.getAllChildren.Cast<DOI>().OrderBy((DOI node) => node.IntId).ToList().Cast<IICFElement>();
                        BuildRefList.Set(nombreLista, result.Cast<IICFElement>().ToList());
                        break;
                }
            }
            return ("");
        }

        /// <summary>
        /// Both overloads restart the shared stopwatch; the argument of the second one is ignored.
        /// </summary>
        private string HazStartWatch()
        {
            CYMEMEXRegisterTime.Start(stopwatch);
            return "";
        }

        private string HazStartWatch(string s)
        {
            CYMEMEXRegisterTime.Start(stopwatch);
            return "";
        }

        /// <summary>
        /// Stops the shared stopwatch and logs the label given as argument; the elapsed seconds are
        /// also added as a developer warning tied to the current build line.
        /// </summary>
        private string HazShowElapsedTime(string s)
        {
            s = EntreParent(s);

            string mensaje = "";


            mensaje = "ElapseTime " + s;
            CYMEMEXRegisterTime.StopAndLog(stopwatch, mensaje);
            if (stopwatch != null)
            {
                AñadeAListaAvisosDeveloper("LogicBuild - : " + mensaje + " " + stopwatch.Elapsed.TotalSeconds.ToString() + " s", AVISO, CurrentBuildElement.Linea);
            }

            return ("");
        }

        /// <summary>
        /// Arguments are an attribute element whose value is a comma-separated signal description,
        /// then the FC and LD instance values used to build the tag "fc.ldInst/signal". Returns
        /// "false" only when the first argument does not resolve to an Attrib.
        /// </summary>
        private string HazSetFCDAsSignalsTag(string s)
        {
            s = EntreParent(s);
            int elemCount = 0;
            int backCountMax = 0;
            string signalTag = string.Empty;
            string attributeValue = string.Empty;
            DataUnit metaReference = null;
            int indexISC = 0;
            //VAriables signals
            string signalA = "0";
            int numberMS_AssociatedData = 0;
            string numISC_DA = "-1";

            #region Read parameters
            string[] aux2List = s.SpecialSplitCSVParam();
            IICFElement iICFElement_aux = GetIICFElementFromString(aux2List[0], IED_compilandose);
            if (iICFElement_aux != null)
            {
                if (iICFElement_aux is Attrib)
                {
                    attributeValue = (((iICFElement_aux as Attrib).Value)).ToString();
                }
                else
                {
                    return "false";
                }
            }
            else
            {
                return "false";
            }
            // elemCount is always 0 here.
            string fcValue = ObtValor(aux2List[1], elemCount);
            string ldInstValue = ObtValor(aux2List[2], elemCount);

            List<string> attributeValueSplitted = attributeValue.Split(',').ToList<string>();
            // A trailing comma leaves an empty last token, which is dropped so it is not read as
            // data.
            if (string.IsNullOrEmpty(attributeValueSplitted[attributeValueSplitted.Count() - 1]))
            {
                attributeValueSplitted.RemoveAt(attributeValueSplitted.Count() - 1);
            }


            // The token after "P" picks the kind and indexISC then points at its data. If "P" is
            // missing, FindIndex gives -1, so the first token is taken as the kind. Example:
            // "P,S,5" gives kind "S" and index 5.
            indexISC = attributeValueSplitted.FindIndex(el => el.Trim() == "P") + 1;
            string PositionOfCharacter = attributeValueSplitted.ElementAt(indexISC);
            indexISC++;

            switch (PositionOfCharacter)
            {
                // Single: the Item with Index 5 (from the example) in the ISC group gets the tag
                // "fc.ldInst/0", since signalA keeps its "0" default.
                case "S": //Single
                    signalTag = fcValue + '.' + ldInstValue + '/' + signalA;
                    metaReference = BuildMetaRef.Get("mrRsGroupISC") as DataUnit;
                    numISC_DA = attributeValueSplitted[indexISC];
                    WriteFCDASignalTag(metaReference, numISC_DA, signalTag);
                    break;

                // Data is a count followed by that many (signal, index) pairs. Example
                // "P,MS,2,a,3,b,4": Item 3 gets "fc.ldInst/a" and Item 4 gets "fc.ldInst/b".
                case "MS": // Multiple Single
                    metaReference = BuildMetaRef.Get("mrRsGroupISC") as DataUnit;
                    numberMS_AssociatedData = Convert.ToInt16(attributeValueSplitted[indexISC]);
                    indexISC++;
                    for (backCountMax = 0; backCountMax < numberMS_AssociatedData; backCountMax++)
                    {
                        signalA = attributeValueSplitted[indexISC];
                        indexISC++;
                        numISC_DA = attributeValueSplitted[indexISC];
                        signalTag = fcValue + '.' + ldInstValue + '/' + signalA;
                        WriteFCDASignalTag(metaReference, numISC_DA, signalTag);
                        indexISC++;
                    }
                    break;

                // Origins cannot be tagged yet because they depend on another Item's tag. The list
                // is emptied and everything after the kind is stored with the ISC group for
                // HazReevaluateOriginsInFCDA.
                case "O": // Origins
                    metaReference = BuildMetaRef.Get("mrRsGroupISC") as DataUnit;
                    if (FCDAorigins_ISC_InfoList != null)
                    {
                        FCDAorigins_ISC_InfoList.Clear();
                    }
                    else
                    {
                        FCDAorigins_ISC_InfoList = new List<originInfoStruct>();
                    }
                    string[] originInfoValues = new string[attributeValueSplitted.Count() - indexISC];
                    attributeValueSplitted.CopyTo(indexISC, originInfoValues, 0, attributeValueSplitted.Count - indexISC);
                    originInfoStruct auxStruct = new originInfoStruct // Guardamos un Struct con todos los parámetros
                    {
                        iscParent = metaReference,
                        originInfo = originInfoValues
                    };
                    FCDAorigins_ISC_InfoList.Add(auxStruct);
                    break;

                // Measures and counters use the default signal "0" like Single, but write into the
                // MEA or CON group.
                case "M": //Measures
                    numISC_DA = attributeValueSplitted[indexISC];
                    signalTag = fcValue + '.' + ldInstValue + '/' + signalA;
                    metaReference = BuildMetaRef.Get("mrRsGroupMEA") as DataUnit;
                    WriteFCDASignalTag(metaReference, numISC_DA, signalTag);
                    break;

                case "C": //Counters
                    numISC_DA = attributeValueSplitted[indexISC];
                    signalTag = fcValue + '.' + ldInstValue + '/' + signalA;
                    metaReference = BuildMetaRef.Get("mrRsGroupCON") as DataUnit;
                    WriteFCDASignalTag(metaReference, numISC_DA, signalTag);
                    break;

                // Kinds "Q", "T" and any unknown kind change nothing.
                case "Q":
                    break;
                case "T":
                    break;
                default:
                    break;
            }
            #endregion
            return string.Empty;
        }


        /// <summary>
        /// Finds the Item child whose "Index" attribute, as text, equals IndexSignal and replaces
        /// its Tag. No match leaves everything unchanged. Two matching Items, or an Item without
        /// exactly one "Index" attribute, make Single/SingleOrDefault throw.
        /// </summary>
        private void WriteFCDASignalTag(DataUnit parent, string IndexSignal, string signalTag)
        {

            //search for the signal
            var eleme = parent.getAllChildren.OfType<Item>().SingleOrDefault(it => it.Attributes.Single(at => at.Id == "Index").Value.ToString() == IndexSignal);
            //change the tag with the FCDA reference
            if (eleme != null)
            {
                eleme.Tag = signalTag;
            }
        }

        /// <summary>
        /// Arguments are the group element, the index and the tag. The index and tag are resolved
        /// through ObtValor before writing.
        /// </summary>
        private string HazWriteFCDASignalTag(string s)
        {
            s = EntreParent(s);
            string[] aux2List = s.SpecialSplitCSVParam();
            var iICFElement_aux = GetIICFElementFromString(aux2List[0], IED_compilandose);
            if (iICFElement_aux != null)
            {
                string IndexSignal = ObtValor(aux2List[1]);
                string signalTag = ObtValor(aux2List[2]);

                WriteFCDASignalTag(iICFElement_aux as DataUnit, IndexSignal, signalTag);
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops origins parked by HazSetFCDAsSignalsTag so a later reevaluation does not apply
        /// them.
        /// </summary>
        private string HazClearOriginsInFCDA()
        {
            if (FCDAorigins_ISC_InfoList != null)
            {
                FCDAorigins_ISC_InfoList.Clear();
            }
            return string.Empty;
        }

        /// <summary>
        /// Each parked origin list holds groups of: source Index, count, then count (suffix, target
        /// Index) pairs. Example ["7","2","x","8","y","9"]: with Item 7 tagged "T", Item 8 gets
        /// "T.x" and Item 9 gets "T.y". This depends on Item 7 already having its tag, so it must
        /// run after the Single/Multiple Single calls.
        /// </summary>
        private string HazReevaluateOriginsInFCDA()
        {

            //---ORIGINS 
            var FCDAreference = string.Empty;
            int readIndex = 0;
            string numISC_DA = string.Empty;
            int DA_numAssociatedData = 0;
            string originInfo = string.Empty;
            string signalTag = string.Empty;
            string signalA = "-1";

            foreach (originInfoStruct itemStruct in FCDAorigins_ISC_InfoList)
            {

                // readIndex is advanced across all groups of the entry until the whole array has
                // been consumed.
                while (itemStruct.originInfo.Count() > readIndex)
                {

                    numISC_DA = itemStruct.originInfo[readIndex];
                    readIndex++;

                    //Extraer Signal de Dirección:
                    FCDAreference = itemStruct.iscParent.getAllChildren.OfType<Item>().SingleOrDefault(it => it.Attributes.Single(at => at.Id == "Index").Value.ToString() == numISC_DA).Tag;
                    DA_numAssociatedData = Convert.ToInt16(itemStruct.originInfo[readIndex]);
                    readIndex++;
                    for (int i = 0; i < DA_numAssociatedData; i++)
                    {
                        originInfo = itemStruct.originInfo[readIndex];
                        readIndex++;
                        signalA = itemStruct.originInfo[readIndex];
                        readIndex++;
                        signalTag = FCDAreference + '.' + originInfo;
                        WriteFCDASignalTag(itemStruct.iscParent, signalA, signalTag);
                    }

                }
            }
            return string.Empty;
        }


        /// <summary>
        /// The second argument names the meta variable that receives the count; the first is not
        /// read. Only user-settable groups (ValKind "Set") under the "Dig" resource group are
        /// counted, and only their Items with ShowEdit "true". Example: groups with 3 and 2 such
        /// items give the header "5 #Number of digital signals".
        /// </summary>
        private string HazWriteDigResourcesInCFP(string s)
        {
            string cfpString = "";
            var cuantos = 0;
            s = EntreParent(s);
            string[] aux0List = s.SpecialSplitCSVParam();
            IEnumerable<RsGroup> iicfDigSigs = (IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>().Single(el => el.Id == "Dig")).getAllChildren.OfType<RsGroup>().Where(rs => rs.ValKind.ToString() == "Set");
            foreach (RsGroup rsGrup in iicfDigSigs) //it's a gsegroup
            {
                cuantos += rsGrup.Items.Where(it => it.ShowEdit == "true").Count();
            }
            cfpString += cuantos + " #Number of digital signals" + Constants.NewLineLineFeedString;
            WriteCFPUserDigitalSignals(ref cfpString, iicfDigSigs);
            BuildMetaVar.Set(aux0List[1].Trim(), cuantos.ToString());
            return cfpString;
        }

        /// <summary>
        /// Like HazWriteDigResourcesInCFP, but relay signals whose CanSetValue differs from the IDF
        /// profile are printed first, sorted by _desc. The header adds their number to the user
        /// count, while the meta variable receives only the user count.
        /// </summary>
        private string HazWriteModifiedDigResourcesInCFP(string s)
        {
            string cfpString = "";
            var cuantos = 0;
            int numDigValues = 0;


            s = EntreParent(s);
            string[] aux0List = s.SpecialSplitCSVParam();
            List<Item> relayModifedDigSig = new List<Item>();

            GetModifiedDigSig(relayModifedDigSig);
            // Stops the stopwatch that GetModifiedDigSig started, so the logged time covers the
            // IDF read and comparison.
            CYMEMEXRegisterTime.StopAndLog(stopwatch);
            numDigValues = relayModifedDigSig.Count();

            IEnumerable<RsGroup> iicfDigSigs = (IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>().Single(el => el.Id == "Dig")).getAllChildren.OfType<RsGroup>().Where(rs => rs.ValKind.ToString() == "Set");
            foreach (RsGroup rsGrup in iicfDigSigs) //it's a gsegroup
            {
                cuantos += rsGrup.Items.Where(it => it.ShowEdit == "true").Count();
            }

            cfpString += (numDigValues + cuantos) + " #Number of digital signals" + Constants.NewLineLineFeedString;

            var relayFunc = relayModifedDigSig.OrderBy(it => it._desc);
            //add all modified relay digital signals to the cfp string
            WriteCFPRelaysModifiedDigitalSignal((relayFunc).ToList(), ref cfpString);
            WriteCFPUserDigitalSignals(ref cfpString, iicfDigSigs);

            BuildMetaVar.Set(aux0List[1].Trim(), cuantos.ToString());
            return cfpString;
        }


        /// <summary>
        /// Fills the caller's list with the non-"Set" digital signals of the compiled IED whose
        /// CanSetValue differs from that of the same signal in the model's IDF profile. Matching is
        /// by group Id and then item Id.
        /// </summary>
        private void GetModifiedDigSig(List<Item> relayModifedDigSig)
        {
            //search the variable for the idf file of the ied
            string idfPath = Cymemex.Common.ICFDataManager.Operators.ProfilesFunctions.GetIDFFile(IED_compilandose.ModelType);

            //read xml to get the digital signals for origin child
            CYMEMEXRegisterTime.Start(stopwatch);
            var serializer = new XmlSerializer(typeof(ICFModel));
            IEnumerable<RsGroup> relayDigSig;
            using (XmlReader reader = XmlReader.Create(idfPath))
            {
                // The IDF file is deserialized in full before the reader is disposed; only the
                // first IED of that model is compared.
                relayDigSig = ((((ICFModel)serializer.Deserialize(reader)).IEDs[0].Resources).getAllChildren.OfType<ResourceGroup>().Single(el => el.Id == "Dig")).getAllChildren.OfType<RsGroup>().Where(rs => rs.ValKind.ToString() != "Set");
            }

            foreach (RsGroup relayDigRsGrp in IED_compilandose.Resources.getAllChildren.OfType<ResourceGroup>().Single(el => el.Id == "Dig").getAllChildren.OfType<RsGroup>().Where(rs => rs.ValKind.ToString() != "Set"))
            {
                // Each compiled group must exist exactly once in the IDF, otherwise Single throws.
                RsGroup rsGroupOfRelay = relayDigSig.Single(rs => rs.Id == relayDigRsGrp.Id);

                foreach (Item digSig in relayDigRsGrp.Items)
                {
                    Item digSigOfRelay = rsGroupOfRelay.Items.SingleOrDefault(it => it.Id == digSig.Id);

                    // A signal missing from the IDF stops the whole comparison: a developer error
                    // and a translated user warning are raised and UltimaOperFuncOK is cleared.
                    // Signals already added stay in the list.
                    if (digSigOfRelay == null)
                    {
                        AñadeAListaAvisosDeveloper("ICF file created with an older and not compatible version of idf file", ERROR, CurrentBuildElement.Linea);
                        string shortName = digSig.Attributes.Single(at => at.Id == "ShortName").Value.ToString();
                        AñadeAvisoUsuario((UITextLookupConverter.Traduccion("Signal") + ": " + digSig.Id + " =" + shortName + " " + UITextLookupConverter.Traduccion("isNoLongerValid") + "; " + UITextLookupConverter.Traduccion("doesnotExist") +" in " + idfPath), "ERROR");
                        UltimaOperFuncOK = false;   //para que salgan los mensajes
                        return;
                    }
                    if (digSig.CanSetValue != digSigOfRelay.CanSetValue)
                    {
                        relayModifedDigSig.Add(digSig);
                    }
                }
            }
        }
        /// <summary>
        /// Appends one line per signal: three tabs, then id,control,visible,def,parentId, then the
        /// associated signal id if one is set, then IntId if present. Ids are lowercased with
        /// "0xf0" replaced by "0x", so "0xF012" is printed as "0x12".
        /// </summary>
        private void WriteCFPRelaysModifiedDigitalSignal(List<Item> relayModifedDigSig, ref string Texts)
        {
            string visible = "N";
            string def = "N";
            string control = "0";
            string id_OfCtrlSigOp = string.Empty;
            string assSignal = string.Empty;

            // default value N!!

            foreach (var digSig in relayModifedDigSig)
            {
                // The control field is always "0xFFFF" for these lines.
                control = "0xFFFF";
                // Visibility is the inverse of settability: "N" when CanSetValue is "true", "S"
                // otherwise.
                if (digSig.CanSetValue.Equals("true"))
                {
                    visible = "N";
                }
                else
                {
                    visible = "S";
                }





                // Each signal must have exactly one attribute named "leveltype" and one named
                // "AssociatedSignal", or Single throws. A leveltype of "0" gives "N"; any other
                // value gives "P".
                if (digSig.Attributes.Where(at => at.Name.ToString() == "leveltype").Single().Value.ToString().Equals("0"))
                {
                    def = "N";
                }
                else
                {
                    def = "P";
                }


                assSignal = digSig.Attributes.Where(at => at.Name.ToString() == "AssociatedSignal").Single().Value.ToString();
                if (String.IsNullOrEmpty(assSignal))
                {
                    if (digSig.IntId != null)
                    {
                        Texts += "\t\t\t" + digSig.Id.ToLower().Replace("0xf0", "0x") + "," + control + "," + visible + "," + def + "," + digSig.Parent.Id + "," + digSig.IntId + "\r\n";
                    }
                    else
                    {
                        Texts += "\t\t\t" + digSig.Id.ToLower().Replace("0xf0", "0x") + "," + control + "," + visible + "," + def + "," + digSig.Parent.Id + "\r\n";

                    }
                }
                else
                {
                    // A non-empty AssociatedSignal is resolved to its element relative to this
                    // signal, and that element's Id is normalized the same way and trimmed.
                    id_OfCtrlSigOp = DataOperators.GetReferencedElement(assSignal, digSig, false, true).Id.ToLower().Replace("0xf0", "0x").Trim();
                    if (digSig.IntId != null)
                    {
                        Texts += "\t\t\t" + digSig.Id.ToLower().Replace("0xf0", "0x") + "," + control + "," + visible + "," + def + "," + digSig.Parent.Id + "," + id_OfCtrlSigOp + "," + digSig.IntId + "\r\n";

                    }
                    else
                    {
                        Texts += "\t\t\t" + digSig.Id.ToLower().Replace("0xf0", "0x") + "," + control + "," + visible + "," + def + "," + digSig.Parent.Id + "," + id_OfCtrlSigOp+ "\r\n";
                    }

                }
            }
        }

        #endregion
    }
}
