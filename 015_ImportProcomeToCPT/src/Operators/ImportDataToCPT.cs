/*
 * Copies PROCOME signal lists from a loaded ICF model into the configuration of a target IED.
 * MapDataToCPT stores the target in the static CPT field, turns off
 * DataOperators.ConstraintsEnabled, disables the main window and shows progress, then calls
 * InsertIEDProcomeData for each relay IED in the source. That method first registers the IED
 * through AddIEDToList, which also sets the static iedname and tagIEDAttribInfo. The Add* methods
 * and AddGenericSignal read those fields, so registration must come first. Each Add* method finds
 * the CPT resource group whose Tag equals the IED name and adds one data unit per source item.
 */
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using ConfigToolCommons;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ImportProcomeToCPT.Operators
{  
    public static class ImportDataToCPT
    {
        /// <summary>
        /// Target of the current import, set by MapDataToCPT; InsertIEDProcomeData and every helper
        /// resolve references against it, so it must be set before they run.
        /// </summary>
        public static IED CPT;
        #region miembros privados
        /// <summary>
        /// Each Add* method overwrites its group field for every IED it processes, so these hold
        /// the group of the most recent IED only.
        /// </summary>
        private static RsGroup iscRsGroup, issRsGroup, meaRsGroup, conRsGroup, iseRsGroup, ismRsGroup;
        private static string iedname;

        /// <summary>
        /// Built in AddIEDToList from the source IED identifier and added unchanged to every signal
        /// created afterwards.
        /// </summary>
        private static AttribInfo tagIEDAttribInfo;
        /// <summary>
        /// Incremented once per relay IED and passed to UpdateProgressBar.
        /// </summary>
        private static int progress = 0;
        public static int totCount = 100;
        public static string progressDetail;

        #endregion miembros privados
        #region miembros publicos
        
        public static string[] IEDTriggerActions = new string[] { "UpDateSIPCO", "UpDateComms" };
        #endregion

        #region constantes
        /// <summary>
        /// Holds the ConstraintsEnabled value from before the import so MapDataToCPT can put it
        /// back at the end.
        /// </summary>
        private static bool oldConstraintsEnabledVal;

        /// <summary>
        /// Reference expressions resolved with GetReferencedElement against the source IED to find
        /// the parent of each PROCOME list.
        /// </summary>
        public const string RefToISCParentIRV = "%$.References.Procome.ISCs%";
        public const string RefToMEAParentIRV = "%$.References.Procome.MEAs%";
        public const string RefToCONParentIRV = "%$.References.Procome.CONs%";
        public const string RefToISEParentIRV = "%$.References.Procome.ISEs%";
        public const string RefToISSParentIRV = "%$.References.Procome.ISSs%";
        public const string RefToISMParentIRV = "%$.References.Procome.ISMs%";

        /// <summary>
        /// Longer model types are cut to this length, e.g. a 14-character ModelType keeps its first
        /// 11 characters.
        /// </summary>
        public const ushort MODELNAMEMAXLENGTH = 11;
        #endregion

        public static void MapDataToCPT(ICFModel sourceICF, IED targetIED)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            bool modified = false;
            CPT = targetIED;

            // Constraints stay off during the bulk insert; the caught exception path still reaches
            // the restore at the end.
            oldConstraintsEnabledVal = DataOperators.ConstraintsEnabled;
            DataOperators.ConstraintsEnabled = false;

            GenericAppStatusInfo.Instance.Reset();
            GenericAppStatusInfo.Instance.UpdateBarVisibility("Visible");
            GenericAppStatusInfo.Instance.UpdateAppStatus(UITextLookupConverter.Traduccion("ImportingData"));

            GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), false);

            try
            {
                // Only relay IEDs are imported; other IEDs are skipped without advancing progress.
                foreach (IED ied in sourceICF.IEDs)
                {
                    if (ied.IsRelay())
                    {
                        GenericAppStatusInfo.Instance.UpdateProgressBar(++progress);
                        GenericAppStatusInfo.Instance.UpdateDetail(UITextLookupConverter.Traduccion("Retrieving information from IED " + iedname));

                        // The OR accumulates results, e.g. three IEDs returning false, true and
                        // false leave modified true and report InsertionFinished.
                        modified |= InsertIEDProcomeData(ied);
                    }
                    
                }
                Mouse.OverrideCursor = null;

                if (modified)
                {                    
                    MessageBox.Show(UITextLookupConverter.Traduccion("InsertionFinished"));
                }
                else
                { 
                    MessageBox.Show(UITextLookupConverter.Traduccion("NoNewDataInserted"));
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; IEDs already inserted stay in place, and the reset
                // lines below still run because nothing is rethrown.
                MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("InsertionFailed") + " " + ex.Message);
            }
            GenericAppStatusInfo.Instance.Reset();
            GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
            DataOperators.ConstraintsEnabled = oldConstraintsEnabledVal;
        }

        /// <summary>
        /// Returns false only when AddIEDToList rejects the IED, and then nothing else is added;
        /// otherwise it returns true even if none of the six lists exists in the source.
        /// </summary>
        public static bool InsertIEDProcomeData(IED iedSource)
        {
            DataUnit newIED;

            if ((newIED = AddIEDToList(iedSource)) == null)
            {
                return false;
            }

            // Same trimmed name that AddIEDToList stored in iedname; the Add* methods use it to
            // find the matching resource group.
            string caid_iedname = iedSource.GetIEDName_FromIED().Trim();

            // A category with no reference in the source is skipped; otherwise the first child of
            // the referenced parent is the list whose items are copied.
            DataUnit ISCs = DataOperators.GetReferencedElement(RefToISCParentIRV, iedSource);

            if (ISCs != null)
            {
                AddISCs(ISCs.getAllChildren.First(), caid_iedname);
            }

            DataUnit ISEs = DataOperators.GetReferencedElement(RefToISEParentIRV, iedSource);
            if (ISEs != null)
            {
                AddISEs(ISEs.getAllChildren.First(), caid_iedname);
            }

            DataUnit ISSs = DataOperators.GetReferencedElement(RefToISSParentIRV, iedSource);
            if (ISSs != null)
            {
                AddISSs(ISSs.getAllChildren.First(), caid_iedname);
            }

            DataUnit MEAs = DataOperators.GetReferencedElement(RefToMEAParentIRV, iedSource);
            if (MEAs != null)
            {
                AddMEAs(MEAs.getAllChildren.First(), caid_iedname);
            }

            DataUnit CONs = DataOperators.GetReferencedElement(RefToCONParentIRV, iedSource);
            if (CONs != null)
            {
                AddCONs(CONs.getAllChildren.First(), caid_iedname);
            }

            DataUnit ISMs = DataOperators.GetReferencedElement(RefToISMParentIRV, iedSource);
            if (ISMs != null)
            {
                AddISMs(ISMs.getAllChildren.First(), caid_iedname);
            }

            return true;
        }

        private static DataUnit AddIEDToList(IED iedSource)
        {
            // The CPT's IED list, used below for the duplicate check.
            DataUnit CPTIEDList = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", CPT);
            
            var identResult = iedSource.ValidateIEDIdentifierAndName(CPT.ICF);
            // Name or identifier conflicts with the CPT reject the IED; any other result
            // continues.
            switch (identResult)
            {
                case Constants.IEDLoadOptions.NameExistsInCPT:
                case Constants.IEDLoadOptions.IdNameMismatchInCPT:
                case Constants.IEDLoadOptions.IdExistsInCPT:
                    return null;
            }
            
            // The static name and tag are set before the duplicate check, so they change even when
            // this method then returns null.
            string iedName = iedname = iedSource.GetIEDName_FromIED().Trim();
            string iedIdentifier = iedSource.GetIEDIdentifier_FromIED().Trim();
            tagIEDAttribInfo = new AttribInfo("Tag_IED", iedIdentifier);
            // An IED counts as a duplicate only when both trimmed IED_name and IED_id match an
            // existing item.
            if (CPTIEDList.getAllChildren.OfType<Item>().Where(it => it.Attributes.SingleOrDefault(at => at.Id == "IED_name").Value.ToString().Trim() == iedName
                        && it.Attributes.SingleOrDefault(at => at.Id == "IED_id").Value.ToString().Trim() == iedIdentifier).Any())
            {
                return null;
            }
            else
            {
                string shortModelType = string.Empty;
                if (iedSource.ModelType.Length > MODELNAMEMAXLENGTH)
                {
                    shortModelType = iedSource.ModelType.Substring(0, MODELNAMEMAXLENGTH);
                }
                else
                {
                    shortModelType = iedSource.ModelType;
                }
                // The returned unit is non-null on success, which tells InsertIEDProcomeData to go
                // on adding signals.
                DataUnit newIEDUnit = CPTDataOperators.AddIEDToIEDsList(iedName, shortModelType, iedIdentifier, "1", CPT);                
                return newIEDUnit;
            }
        }

        //Lista Supervisión de Circuitos
        private static void AddISCs(DataUnit iscRsGrpIRV, string iedName)
        {
            // SingleOrDefault throws if more than one group carries this Tag.
            iscRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%", CPT)
                    .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;

            // Only Item children are copied; other child types in the list are ignored.
            foreach (Item it in iscRsGrpIRV.getAllChildren.OfType<Item>())
            {
                string idref = GetAttribValue(it, "idref");
                string index = GetAttribValue(it, "Index");  
                
                AddGenericSignal(
                    iscRsGroup,
                    "tUCSComsSingleDig::tSubstSingleDigSig",
                    index,
                    idref);
            }
        }
        //Lista Mandos
        private static void AddISEs(DataUnit iseRsGrpIRV, string iedName)
        {
            
            iseRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%", CPT)
                        .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;
            foreach (Item it in iseRsGrpIRV.getAllChildren.OfType<Item>())
            {
                // Desc and idref_CmdAction are joined without a separator, e.g. "Open" and "Cmd1"
                // give "OpenCmd1"; a missing attribute adds an empty string.
                string descRed = GetAttribValue(it, "Desc") + GetAttribValue(it, "idref_CmdAction");
                string index = GetAttribValue(it, "Index");
        
                AddGenericSignal(
                    iseRsGroup,
                    "tUCSComsMandos::tSubstDigCmd",
                    index,
                    descRed);
            }
        }
        //Lista MEAs
        private static void AddMEAs(DataUnit meaRsGrpIRV, string iedName)
        {
            // MEAs are built inline rather than through AddGenericSignal because they also set
            // Desc and Origen.
            meaRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%", CPT)
                .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;
            foreach (Item it in meaRsGrpIRV.getAllChildren.OfType<Item>())
            {
                List<AttribInfo> attributes = new List<AttribInfo>();
                List<AttribInfo> fixedAttributes = new List<AttribInfo>();

                string descRed = GetAttribValue(it, "idref");

                // Name_IED comes from the parameter here, which holds the same trimmed name as the
                // static iedname used by AddGenericSignal.
                attributes.Add(tagIEDAttribInfo);
                attributes.Add(new AttribInfo("Index", GetAttribValue(it, "Index")));
                attributes.Add(new AttribInfo("Name_IED", iedName));
                attributes.Add(new AttribInfo("Desc_red", descRed));
                attributes.Add(new AttribInfo("Desc", descRed));
                // Origen is searched among all descendants of the item, not just its direct
                // children.
                attributes.Add(new AttribInfo("Origen", GetAttribValue(it, "offset", true)));

                DataOperators.AddDataUnit(
                    meaRsGroup,
                    "tUCSComsAnalog::tSubstMEA",
                    fixedAttributes, attributes);
            }
        }
        //Lista de contadores
        private static void AddCONs(DataUnit conRsGrpIRV, string iedName)
        {         
            // Counters use the same pattern as ISCs: idref becomes Desc_red.
            conRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%", CPT)
                .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;
            foreach (Item it in conRsGrpIRV.getAllChildren.OfType<Item>())
            {
                string idref = GetAttribValue(it, "idref");
                string index = GetAttribValue(it, "Index");

                AddGenericSignal(
                    conRsGroup,
                    "tUCSComsCounter::tSubstDigCounter",
                    index,
                    idref);
            }
        }
        //Lista Estados
        private static void AddISSs(DataUnit issRsGrpIRV, string iedName)
        {
            // States use the same pattern, with idref as Desc_red and no Desc.
            issRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISSs.SubstISSs%", CPT)
                .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;
            foreach (Item it in issRsGrpIRV.getAllChildren.OfType<Item>())
            {
                string idref = GetAttribValue(it, "idref");
                string index = GetAttribValue(it, "Index");

                AddGenericSignal(
                    issRsGroup,
                    "tUCSComsEscSalDig::tSubstISS",
                    index,
                    idref);
            }
        }
        //Lista Medidas
        private static void AddISMs(DataUnit ismRsGrpIRV, string iedName)
        {
            // Measurement items use the same pattern as states under their own stereotype.
            ismRsGroup = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISMs.SubstISMs%", CPT)
                .getAllChildren.SingleOrDefault(rs => rs.Tag == iedName) as RsGroup;

            foreach (Item it in ismRsGrpIRV.getAllChildren.OfType<Item>())
            {              
                string idref = GetAttribValue(it, "idref");
                string index = GetAttribValue(it, "Index");

                AddGenericSignal(
                    ismRsGroup,
                    "tUCSComsEscSalAnalog::tSubstISM",
                    index,
                    idref);
            }
        }

        /// <summary>
        /// Returns the attribute value as a string, or an empty string when no attribute has that
        /// name; SingleOrDefault throws if two share the name.
        /// </summary>
        private static string GetAttribValue(Item it, string attribName, bool deep = false)
        {
            Attrib attrib;
            if (deep)
            {
                attrib = it.GetAllChildrenDeep().OfType<Attrib>().SingleOrDefault(at => at.Name == attribName);
            }
            else
            {
                attrib = it.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == attribName);
            }
            if( attrib != null )
            {
                return attrib.Value.ToString();
            }            
            return string.Empty;
        }      

        /// <summary>
        /// The fixed attribute list is always empty; Desc is added only when desc is non-empty. The
        /// tag and Name_IED come from the static fields set by AddIEDToList.
        /// </summary>
        private static void AddGenericSignal(DataUnit parent, string stereotype, string index, string descRed, string desc = null)
        {
            List<AttribInfo> attributes = new List<AttribInfo>();
            List<AttribInfo> fixedAttributes = new List<AttribInfo>();

            attributes.Add(tagIEDAttribInfo);
            attributes.Add(new AttribInfo("Index", index));
            attributes.Add(new AttribInfo("Name_IED", iedname));
            attributes.Add(new AttribInfo("Desc_red", descRed));
            if (!string.IsNullOrEmpty(desc))
            {
                attributes.Add(new AttribInfo("Desc", desc));
            }

            DataOperators.AddDataUnit(
                    parent,
                    stereotype,
                    fixedAttributes, attributes);
        }
    }
}
