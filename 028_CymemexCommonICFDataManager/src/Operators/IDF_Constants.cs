/*
 * Holds string constants for stereotypes, group names, reference paths, report option names and
 * request ids. Reference constants are dotted paths wrapped in %, stereotype constants may chain
 * two names with ::, and one constant is an XPath query built from the same element names that
 * XNames holds. All members are const, so callers receive the values at compile time.
 */
namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class IDF_Constants
    {
        //constantes
        public const string RCB_STEREOTYPE = "tBRCBRefGrp";

        public const string URCB_STEREOTYPE = "tURCBRefGrp";

        public const string DATASET_STEREOTYPE = "tdatSetRefGrp";

        public const string DATASETGRP_STEREOTYPE = "tDataSetGrp";

        public const string LDevice_STEREOTYPE = "tDispositivosLogicosRefGrp";

        public const string Mandos_STEREOTYPE = "tMandosResGrp";

        public const string Mando_STEREOTYPE = "tMando";

        public const string LNode_STEREOTYPE = "tNodosLogicosRefGrp";

        public const string Item4Redundancy_STEREOTYPE = "tMainRCB";

        /// <summary>
        /// Each RefTo value wraps a path in % signs; the path starts at $ and descends one dot at a
        /// time, for example $ to Resources to SubstDataBase to SubstDigSig to SubstSingleDig.
        /// </summary>
        public const string RefToISCParent = "%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%";
        
        public const string RefToMEAParent = "%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%";

        public const string RefToISSParent = "%$.Resources.SubstDataBase.SubstISSs.SubstISSs%";

        public const string RefToCONParent = "%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%";

        public const string RefToISEParent = "%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%";

        public const string RefToISMParent = "%$.Resources.SubstDataBase.SubstISMs.SubstISMs%";

        public const string RefToEscriturasMandosParent = "%$.Resources.SubstDataBase.EscriturasMandosRefGrp.EscriturasMandosResGrp%";
            
        public const string RefToUCSReferences = "%$.References%";
            
        public const string RefToIEDsListInCPT = "%$.References.IEDRefGrp.IEDs.IEDGrp%";
            
        public const string RefToIEDs61850RefGrp = "%$.References.IEDs61850RefGrp%";
        
        /// <summary>
        /// This path has a 0 segment between ETHERNET and MainLANPort, so path segments are not
        /// only names.
        /// </summary>
        public const string RefToMainLANPort = "%$.Hardware.Ports.ETHERNET.0.MainLANPort%";
        
        /// <summary>
        /// Stereotypes containing :: follow the chain form that IDataType.StereotypeChain
        /// describes, base first: here tUCSComsSingleDig is the base and tSubstSingleDigSig is the
        /// type itself.
        /// </summary>
        public const string ISC_STEREOTYPE = "tUCSComsSingleDig::tSubstSingleDigSig";

        public const string MEA_STEREOTYPE = "tUCSComsAnalog::tSubstMEA";

        public const string CON_STEREOTYPE = "tUCSComsCounter::tSubstDigCounter";

        public const string ISE_STEREOTYPE = "tUCSComsMandos::tSubstDigCmd";

        public const string ISM_STEREOTYPE = "tUCSComsEscSalAnalog::tSubstISM";

        public const string ISS_STEREOTYPE = "tUCSComsEscSalDig::tSubstISS";
            
        /// <summary>
        /// LDeviceName and LNodeName equal LDevice_STEREOTYPE and LNode_STEREOTYPE without the
        /// leading t; for example, tNodosLogicosRefGrp gives NodosLogicosRefGrp. They are separate
        /// literals, so editing one does not update the other.
        /// </summary>
        public const string LDeviceName = "DispositivosLogicosRefGrp";

        public const string LNodeName = "NodosLogicosRefGrp";

        public const string RCBRsGrpName = "BRCBGrp";

        public const string RCBPropName = "Report";
            
        public const string Enabled = "Enabled";
            
        public const string ConfigurationRevision = "ConfigurationRevision";

        public const string MandosGrpName = "MandosGrp";

        public const string FCDA_STEREOTYPE = "tFCDA";

        public const string TriggerOptionsName = "TriggerOptions";

        public const string OptFieldsName = "OptionalFields";

        public const string TrgOpsPeriod = "Integrity";

        public const string TrgOpsDChg = "DataChange";

        public const string TrgOpsQChg = "QualityChange";

        public const string TrgOpsDUpd = "DataUpdate";

        public const string TrgOpsGi = "GIEnable";

        public const string OptFieldsSeqNum = "SeqNumber";

        public const string OptFieldsTStamp = "TimeStamp";

        public const string OptFieldsReasonCode = "ReasonCode";

        /// <summary>
        /// dataSet, dataSetRef, entryID, configRef and bufOvfl start in lowercase, while the option
        /// names above start with a capital; each exact case must be kept.
        /// </summary>
        public const string OptFieldsDataSet = "dataSet";

        public const string OptFieldsDataRef = "dataSetRef";

        public const string OptFieldsEntryId = "entryID";

        public const string OptFieldsConfigRef = "configRef";

        public const string OptFieldsbufOvfl = "bufOvfl";

        /// <summary>
        /// A relative XPath query: from the context node it walks ReferenceGroup with id Protocols,
        /// then ReferenceGroup with id SubstProtoc, then ResourceGroup with id IEC61850Client, then
        /// every RsGroup child, and ends at each Item whose stereotype attribute is
        /// tIEC61850Client. Its element and attribute names equal XNames REFERENCEGROUP,
        /// RESOURCEGROUP, RSGROUP, ITEM, ID and STEREOTYPE, and its last predicate repeats
        /// IEC61850ClientInstanceStereo as a literal.
        /// </summary>
        public const string IEC61850ClientInstancePath = "ReferenceGroup[@id='Protocols']/ReferenceGroup[@id='SubstProtoc']/ResourceGroup[@id='IEC61850Client']/RsGroup/Item[@stereotype='tIEC61850Client']";

        public const string IEC61850ClientInstanceStereo = "tIEC61850Client";

        public const string t61850_UCSRefStereo = "t61850_UCSRefGrp";
        
        public const string IEDSpecificProtocolDataReferenceAttName = "ReferencesList";

        /// <summary>
        /// Holds the same ReferencesList text as IEDSpecificProtocolDataReferenceAttName; the two
        /// are separate constants with equal values.
        /// </summary>
        public const string IEDSpecificProtocolDataReferenceComplexAttName = "ReferencesList";
        
        public const string RCBRedundancyInfoResGrp = "MainRCBResGrp";

        /*Id solicitudes*/
        public const string PROCOME_CONTROL_ID = "1";

        /// <summary>
        /// These ids, like PROCOME_CONTROL_ID above, are strings, so they compare as text: 6 and 06
        /// are different values.
        /// </summary>
        public const string DNP3_CONTROL_ID= "2";

        public const string IEC61850_CONTROL_ID = "6";
        
        public const string IEDIdentifierAttrib= "IED_id";

        public const string IEDNameAttribInSCUsIED = "IED_name";
    }
}
