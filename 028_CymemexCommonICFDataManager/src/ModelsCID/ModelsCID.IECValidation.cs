/*
 * Validates one IED's configuration held in an SCL model. It walks access points, logical devices,
 * logical nodes, DOIs, DAIs and ExtRef inputs, and collects messages as (text, ErrorType) pairs.
 * The static ValidateIED runs PerformValidation on one shared instance, which resets all run state
 * and then descends through PerformIEDValidation, PerformLDeviceValidation, PerformLN0Validation
 * or PerformLNValidation, and the control block, dataset, input, DOI and DAI checks, ANDing each
 * result into a success flag. Counters filled during the walk are compared with the IED's service
 * limits only after all access points are done. The currentAP, currentLD, currentLN and targetDA
 * fields act as a cursor shared by the checks and GetPath, so the checks must run in traversal
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.Infrastructure.UIHelpers;
using System.Windows.Input;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Per-run state lives in instance fields, but callers use only the static methods. Each of
    /// those goes through GetInstance, so the messages and late-binding list left by the last
    /// ValidateIED call stay readable until the next run resets them.
    /// </summary>
    public class IECValidation
    {
        #region Properties
        /// <summary>
        /// Created on first use by GetInstance and kept for the life of the process, so state
        /// survives between the static calls.
        /// </summary>
        private static IECValidation instance;
        /// <summary>
        /// Model passed to the last run; its RelatedSCL supplies the IED list, the data type
        /// templates and the full ExtRef list used by the checks.
        /// </summary>
        private Models.IED targetIED;
        /// <summary>
        /// Flattened list of every descendant resource of targetIED that has a non-empty IntId,
        /// rebuilt on each run. intAddr data units and DOI mapping references are looked up here by
        /// IntId.
        /// </summary>
        private IList<Models.DataUnit> iedResources;
        /// <summary>
        /// First IED of the SCL. All per-IED checks, service limits and path texts use this one,
        /// even when the SCL holds several IEDs.
        /// </summary>
        private tIED tIED;
        /// <summary>
        /// currentAP, currentLD and currentLN are set as the walk enters each level. GetPath, the
        /// GrRef check in PerformDAIValidation and the ExtRef checks read them, so they describe
        /// the node being checked only while the walk is inside it.
        /// </summary>
        private tAccessPoint currentAP;
        private tLDevice currentLD;
        private tAnyLN currentLN;
        /// <summary>
        /// Data attribute resolved by CheckPublisher for the ExtRef being checked; CheckIntAddr
        /// reads it right afterwards to learn the target's bType.
        /// </summary>
        private tAbstractDataAttribute targetDA;
        /// <summary>
        /// In edit mode, many checks report through errorType as warnings instead of errors, and
        /// invalid ExtRefs are removed from the model.
        /// </summary>
        private bool FlagEditMode;

        /// <summary>
        /// Distinct GSEControl blocks that subscribed ExtRefs point to, filled by CheckPublisher
        /// through AddUnique. Their count is the number of GOOSE subscriptions checked against
        /// maxGo.
        /// </summary>
        private List<tGSEControl> gseControlList = new List<tGSEControl>();
        /// <summary>
        /// Distinct SampledValueControl blocks referenced by SMV ExtRefs; their count is checked
        /// against maxSv.
        /// </summary>
        private List<tSampledValueControl> smvControlList = new List<tSampledValueControl>();
        /// <summary>
        /// ExtRefs of the logical node whose inputs are being checked that failed a check. It is
        /// cleared at the start of each node's input check. The q-attribute check reads it to
        /// reject a q ExtRef whose partner already failed. ProcessInvalidExtrefs removes its
        /// entries in edit mode.
        /// </summary>
        private List<tExtRef> InvalidExtRefList = new List<tExtRef>();
        /// <summary>
        /// Late-binding GOOSE or SMV ExtRefs with their parent node, recorded by IsLaterBindings
        /// during the walk. RemoveLaterBindExtRefs uses these pairs to delete them later.
        /// </summary>
        private List<Tuple<tAnyLN, tExtRef>> LaterBindExtRefs = new List<Tuple<tAnyLN, tExtRef>>();

        /// <summary>
        /// Message texts. Most end in a colon or space because the caller appends a path, name or
        /// count to them.
        /// </summary>
        private struct ValidationErrorMsgs
        {
            public const string VALERROR_IEDNAMEINSTMAXLENGTHEXCEEDED = "(IEDNAME + inst) exceeds 64 character length for LDevice ";
            public const string VALERROR_DUPLICATEDAPNAME = "Duplicated Access Point Name: ";
            public const string VALERROR_DUPLICATEDLDNAME = "Duplicated ldName: ";
            public const string VALERROR_MISSINGLPHDINROOTLDEVICE = "LPHD node not found in root LDevice: ";
            public const string VALERROR_LPHDONLYINROOTLD = "LPHD LN must be in a root LD. Current LD is not a root one: ";
            public const string VALERROR_DUPLICATEDLPHDINLDEVICE = "Multiple LPHD nodes found in Ldevice: ";
            public const string VALERROR_MISSEDLPHD = "At least one of the LDevices must contain an LPHD node.";
            public const string VALERROR_ALLLOGICALNODESINSAMELDEVICE = "All System Logical Nodes must be in the same LDevice.";
            public const string VALERROR_LPHDCANNOTHAVEPREFIX = "LPHD node cannot have prefix.";
            public const string VALERROR_LNPREFIXINSTMAXLENGTHEXCEEDED = "(prefix + inst) exceeds 12 character length for LN ";
            public const string VALERROR_LN0MUSTHAVENAMPLT = "All LN0s nodes must have a NamPlt node.";
            public const string VALERROR_LN0MUSTHAVECONFIGREV = "All LN0s nodes must have a configRev in NamPlt node.";
            public const string VALERROR_LNMUSTHAVEBEH = "All LN nodes must have a Beh node: ";
            public const string VALERROR_LGOSNUMBEREXCEEDED = "The maximum number of LGOS(100) has been exceeded: ";
            public const string VALERROR_IFLOCSTAMUSTHAVELOC = "All LN nodes that have LocSta must have Loc too: ";
            public const string VALERROR_SETTINGSCOMMANDSMUSTCONFIG = "Settings and controlable elements must be configured: ";
            public const string VALERROR_DUPLICATEDSETTING = "Duplicated setting found: ";
            public const string VALERROR_DUPLICATEDCONTROLLABLE = "Duplicated controllable element: ";
            public const string VALERROR_NONEXISTENTREFERENCE           = "Wrong LGOS reference: ";
            public const string VALERROR_NONEXISTENTREFERENCELSVS       = "Wrong LSVS reference: "; 
            public const string VALERROR_REFERENCEEXCEEDSMAXLENGTH      = "Reference exceeds max length (128)";
            public const string VALERROR_LOGONLYINLN0 = "Log just allowed in LN0: ";
            public const string VALERROR_LOGCONTROLONLYINLN0 = "LogControl just allowed in LN0: ";
            public const string VALERROR_RCBSMAXLIMITEXCEEDED = "RCBs max number exceeded: ";
            public const string VALERROR_NUMOFSGSEQUALTO8 = "'numOfSGs' must be always 8";
            public const string VALERROR_ACTSGBETWEEN1AND8 = "'actSG' must be between 1 and 8." ;
            public const string VALERROR_RPTIDCANNOTBEEMPTY = "'rptID' attribute cannot be empty: ";
            public const string VALERROR_LOGCONTROLMAXNUMBEREXCEEDED = "Maximum number of LCBs exceeded: ";
            public const string VALERROR_EXTREFGOOSESUBSCRIPTIONSMAXNUMBEREXCEEDED = "Maximum number of GOOSE suscriptions exceeded: ";
            public const string VALERROR_EXTREFSMVSUBSCRIPTIONSMAXNUMBEREXCEEDED = "Maximum number of SVM suscriptions exceeded: ";
            public const string VALERROR_LOGCONTROLMUSTBEMAPPEDTOALOG = "Attribute 'logName' of a <LogControl> points to a <Log> which does not exist: ";
            public const string VALERROR_GCBSMAXLIMITEXCEEDED = "GCBs max number exceeded: ";
            public const string VALERROR_SMVCSMAXLIMITEXCEEDED = "SMVC max number exceeded: ";
            public const string VALERROR_LSVSMAXLIMITEXCEEDED = "LSVs max number exceeded: ";
            public const string VALERROR_RPTMUSTHAVEVALIDDATSETREF = "RCBs must contain a valid Data Set reference (in the same LN0): ";
            public const string VALERROR_GSETMUSTHAVEVALIDDATSETREF = "GCBs must contain a valid Data Set reference (in the same LN0): ";
            public const string VALERROR_LCBTMUSTHAVEVALIDDATSETREF = "LCBs must contain a valid Data Set reference (in the same LN0): ";
            public const string VALERROR_RPTINCORRECTDATSETREF = "RCB incorrect Data Set reference: ";
            public const string VALERROR_GSEINCORRECTDATSETREF = "GCB incorrect Data Set reference: ";
            public const string VALERROR_LCBINCORRECTDATSETREF = "LCB incorrect Data Set reference: ";
            public const string VALERROR_DATASETEMPTY = "Dataset cannot be empty: ";
            public const string VALERROR_DSMAXNUMBEREXCEEDED = "Data Set max number exceeded: ";
            public const string VALERROR_DSFCDASMAXNUMBEREXCEEDED = "FCDAs max number exceeded: ";
            public const string VALERROR_FCDASMUSTHAVELDINSTLNCLASSDONAME = "'ldInst', 'lnClass' and 'doName' are mandatory on FCDAs: ";
            public const string VALERROR_DSNAMEMAXLENGTHEXCEEDED = "Data set name length is restricted to 32 characters: ";
            public const string VALERROR_DATASETCANNOTBESECO = "Data Set cannot contain FCs SE nor CO: ";
            public const string VALERROR_GSETDATASETMUSTBESTMXSP = "Data Set for GCB admits only elements with FC: ST, MX or SP: ";
            public const string VALERROR_RCDATASETMUSTBESTMXSPCFDCSGSRORBLEX = "Data Set for RCB admits only elements with FC: ST, MX, SP, CF, DC, SG, SR, OR, BL or EX: ";
            public const string VALERROR_HEALTHMANDATORYINROOTLN0S = "Health DO is mandatory in all root LDs.";
            public const string VALERROR_ALLDOSMUSTHAVEPRIVATE = "Private 'cymemex_intMap' element missed in DO: ";
            public const string VALERROR_VALUEISNOTAVALIDREF = "Invalid reference found: ";
            public const string VALERROR_EXTREFMAXNUMEXCEEDED = "GOOSE extRefs max limit exceeded: ";
            public const string VALERROR_EXTREFMAXNUMUNKNOWN = "Unable to establish GOOSE extRefs max number: Attrib 'maxExtRef' not found.";
            public const string VALERROR_EXTREFSMVMAXNUMEXCEEDED = "SMV extRefs max limit exceeded: ";
            public const string VALERROR_EXTREFSMVMAXNUMUNKNOWN = "Unable to establish SVM extRefs max number: Attrib 'maxExtRef' not found.";
            public const string VALERROR_EXTREFSMVNOTALLOWED = "NO SMV extRefs allowed ";
            public const string VALERROR_EXTREFWRONGLYCONFIGUREDATTRIBUTE = "Incorrect attribute value in ExtRef: ";
            public const string VALERROR_EXTREFGOCBNOTFOUND = "Extref's GSEControl does not exist: ";
            public const string VALERROR_EXTREFREPEATED = "Duplicated extRef found: ";
            public const string VALERROR_EXTREFWRONGINTADDR = "Invalid intAddr in ExtRef: ";
            public const string VALERROR_NULLIEDPOINTER = "Received null IED pointer.";
            public const string VALERROR_EXTREFSERVICETYPENOTALLOWED = "Extref serviceType not allowed: ";
            public const string VALERROR_GOOSESERVICETYPENOTALLOWED = "GOOSE value for serviceType is not allowed because maxGo is 0: ";
            public const string VALERROR_SETTINGCONTROLISUNIQUE = "Only one SettingControl is allowed per device.";
            public const string VALERROR_INVALIDEXREF = "Invalid ExtRefs";
            public const string VALERROR_INVALIDNAME  = "TEMPLATE name not allowed for IID/CID/TCF files";
            public const string VALERROR_INVALIDCLIENTLN = "Wrong ClientLN reference: ";
            public const string VALERROR_CLIENTLNMAXNUMEXCEEDED = "ClientLN max limit exceeded: ";
            public const string VALERROR_EXTREFGOOSESMVSUBSCRIPTIONSMAXNUMBEREXCEEDED = "Maximum number of GOOSE and SVM suscriptions exceeded: ";
            public const string VALERROR_SVCINCORRECTDATSETREF = "SampledValueControl incorrect Data Set reference: ";
            public const string VALERROR_SVCINCORRECTCONFREV = "SampledValueControl incorrect confRev";
            public const string VALERROR_SVCMUSTHAVEVALIDDATSETREF = "SampledValueControl must contain a valid Data Set reference (in the same LN0): ";
            public const string VALERROR_SVCDATASETMUSTBESTMXSP = "Data Set for SampledValueControl admits only elements with FC: ST, MX or SP: ";
            public const string VALERROR_SUBNETWORKEMPTY = "SubNetwork empty: ";
            public const string VALERROR_DUPLICATEDNAME = "IED name duplicated";
            public const string VALERROR_INVALIDFCDA = "Invalid FCDA: ";
            public const string VALERROR_INVALIDDOIMAPPING = "Invalid DOI Mapping: ";
            public const string VALERROR_INVALIDRANGECVALUES = "Invalid rangeC limit values: ";
        }

        /// <summary>
        /// Upper limit on LGOS nodes across the IED and the longest allowed dataset name.
        /// </summary>
        private const uint DEF_LGOSMAXNUMBER = 100u;
        private const uint DEF_DATASETNAMEMAXLENGTH = 32u;

        /// <summary>
        /// Messages of the last run in the order they were added, except for the ExtRef header that
        /// ProcessInvalidExtrefs inserts earlier in the list.
        /// </summary>
        private List<Tuple<string, ErrorType>> validationErrorMessages = new List<Tuple<string, ErrorType>>();
        /// <summary>
        /// True for IID and ICD files. Cross-IED checks (ClientLN, GoCBRef and SvCBRef sources,
        /// ExtRef publishers and type matches) are skipped for these.
        /// </summary>
        private bool isIID_ICD = false;
        /// <summary>
        /// Severity used by checks that depend on the mode: Warning in edit mode, Error otherwise.
        /// Checks that pass ErrorType.Error directly are errors in both modes.
        /// </summary>
        private ErrorType errorType;
        /// <summary>
        /// Bit flags ORed into errorFlags in PerformInputsValidation. INVALIDEXTREF (1) marks a
        /// failed ExtRef; EXTREF_LATEBINDING (2) marks a rejected late-binding one.
        /// </summary>
        private const int INVALIDEXTREF = (1 << 0);
        private const int EXTREF_LATEBINDING = (1 << 1);

        /// <summary>
        /// Setting and control references already claimed by a DOI during this run. A second DOI
        /// claiming the same reference is reported as a duplicate. It is created once and cleared
        /// at the start of every run.
        /// </summary>
        private HashSet<string> configuredStCtrlIds = null;
        
        /// <summary>
        /// Per-run counters, all zeroed in PerformValidation and incremented during the walk.
        /// PerformIEDValidation compares them with the service limits at the end.
        /// </summary>
        private int lnLGOSnumber;
        private uint rcbNumber;
        private uint gseNumber;
        private uint datasetNumber;
        private uint logControlNumber;
        private uint gooseExtrefNumber;
        private uint smvExtrefNumber;
        private int gooseSubscriptionsNumber;
        private int smvSuscriptionNumber;
        private uint smvNumber;
        private uint lsvNumber;
        #endregion

        #region Internal
        /// <summary>
        /// Lazily creates the single shared instance that every static method works on.
        /// </summary>
        private static IECValidation GetInstance()
        {
            if (instance == null)
            {
                instance = new IECValidation();
            }

            return (instance);
        }
        #endregion

        #region Constructors
        public IECValidation()
        {          
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs a full validation with the wait cursor shown. The using block disposes the cursor
        /// object whether validation returns or throws. The defaults validate a CID in edit mode.
        /// The result is false if any check failed; details come from GetLastValidationMessages.
        /// </summary>
        public static bool ValidateIED(Models.IED ied, bool flagEditMode = true, fileType type = fileType.CID)
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                return GetInstance().PerformValidation(ied, flagEditMode, type);
            }
        }
        /// <summary>
        /// Returns a new list holding the last run's message tuples, so callers can change the
        /// returned list without touching the validator's own list.
        /// </summary>
        public static List<Tuple<string, ErrorType>> GetLastValidationMessages()
        {
            List<Tuple<string, ErrorType>> results = new List<Tuple<string, ErrorType>>();
            results.AddRange(GetInstance().validationErrorMessages);

            return results;
        }

        /// <summary>
        /// Deletes every late-binding ExtRef recorded by the last run and frees the resources its
        /// intAddr claimed. Before any validation the list is empty, so the Count check skips the
        /// SCL access. The loop iterates a copied list rather than the field itself.
        /// </summary>
        public static void RemoveLaterBindExtRefs()
        {
            List<Tuple<tAnyLN, tExtRef>> extRefs = new List<Tuple<tAnyLN, tExtRef>>();
            extRefs.AddRange(GetInstance().LaterBindExtRefs);
            if(extRefs.Count > 0)
            {
                // Uses the SCL of the IED from the last ValidateIED call, so this only makes sense
                // after a validation of the same model.
                SCL scl = GetInstance().targetIED.RelatedSCL;
                foreach (Tuple<tAnyLN, tExtRef> extRef in extRefs)
                {
                    RemoveExtRefAndReleaseResource(extRef.Item1, extRef.Item2, scl);
                }
            }

           
        }


        /// <summary>
        /// Frees each resource named in the ExtRef's intAddr, then detaches the ExtRef from its
        /// logical node. This is shared by the late-binding cleanup and the edit-mode removal of
        /// invalid ExtRefs.
        /// </summary>
        private static void RemoveExtRefAndReleaseResource(tAnyLN ln, tExtRef extRef, SCL scl)
        {
            Models.DataUnit res = null;
           
             if (!string.IsNullOrEmpty(extRef.intAddr))
             {
                // intAddr holds up to several "unit,options" segments separated by ';'. For
                // "A1,on;B2,off" the loop looks up units A1 and B2; empty segments and segments
                // with an empty unit are skipped.
                string[] intaddrRefAux = extRef.intAddr.Split(';');
                for(int i = 0; i < intaddrRefAux.Count(); i++)
                {
                    if (!string.IsNullOrEmpty(intaddrRefAux[i]))
                    {
                        string[] intaddrData = intaddrRefAux[i].Split(',');
                        if (!string.IsNullOrEmpty(intaddrData[0]))
                        {
                            // SingleOrDefault gives null when no resource has this IntId and
                            // throws if more than one has it. A resource is freed only when
                            // CanSetValueUsedBy("ExtRef") returns true for it.
                            res = GetInstance().iedResources.SingleOrDefault(res_aux => res_aux.IntId == intaddrData[0]);
                            if (res != null && res.CanSetValueUsedBy("ExtRef"))
                            {
                                res.CanSetValueFree(); //to set assignment as "free"
                            }
                        }
                    }
                }
             }

            ExtMthds.RemoveExtRef(ln, extRef, scl); //removes extref node from parent LN
        }


        #endregion
        #region Validation
        /// <summary>
        /// Entry of one run. It stores the target and mode, derives file-type flags, resets every
        /// counter and list, runs the two SCL-wide checks and then the full IED walk, and ANDs
        /// their results.
        /// </summary>
        private bool PerformValidation(Models.IED ied, bool flagEditMode, fileType type)
        {
            if (ied == null)
            {
                // A null IED still clears the old messages, so GetLastValidationMessages then
                // returns only the null-pointer error.
                validationErrorMessages.Clear();
                AddError(ValidationErrorMsgs.VALERROR_NULLIEDPOINTER, ErrorType.Error);
                return false;
            }

            this.targetIED = ied;
            // Rebuilt on each run, so resources added or renamed since the last validation are
            // taken into account.
            this.iedResources = targetIED.Resources.GetAllChildrenDeep()
                                                                           .Where(res => !string.IsNullOrEmpty(res.IntId))
                                                                           .ToList();
            // Only the first IED in the SCL is validated. IED[0] throws if the SCL has no IEDs.
            this.tIED = ied.RelatedSCL.IED[0];

            this.FlagEditMode = flagEditMode;
            // IID sets both flags. For example, type IID gives isIID_ICD true and isCID true, ICD
            // gives only isIID_ICD, and CID or TCF give only isCID.
            this.isIID_ICD = (type == fileType.IID ) || (type == fileType.ICD);
            bool isCID = (type == fileType.IID ) || (type == fileType.CID) || (type == fileType.TCF);

            // Chosen once per run and read by all the mode-dependent checks below.
            if (FlagEditMode) errorType = ErrorType.Warning;
            else errorType = ErrorType.Error;

            bool success = true;

            //Initialization
            lnLGOSnumber = 0;
            // The counters accumulate across all access points and logical devices, so they must
            // start at zero before the walk. Otherwise limits would be compared against totals
            // left over from earlier runs.
            rcbNumber = 0;
            gseNumber = 0;
            datasetNumber = 0;
            logControlNumber = 0;
            gooseExtrefNumber = 0;
            smvExtrefNumber = 0;
            gooseSubscriptionsNumber = 0;
            smvSuscriptionNumber = 0;
            smvNumber = 0;
            lsvNumber = 0;

            //Clear HashSet variables
            if (configuredStCtrlIds == null) configuredStCtrlIds = new HashSet<string>();
            // Clearing here, not per logical node, makes duplicate setting and control references
            // detectable across the whole IED.
            configuredStCtrlIds.Clear();

            // All lists are reset before any check adds to them. GOOSE and SMV subscription counts
            // are taken from gseControlList and smvControlList at the end, so stale entries would
            // inflate them.
            validationErrorMessages.Clear();
            InvalidExtRefList.Clear();
            LaterBindExtRefs.Clear();
            gseControlList.Clear();
            smvControlList.Clear();



            // The literal IED name TEMPLATE is rejected for IID, CID and TCF files; ICD files keep
            // it.
            if (isCID && (this.tIED.name == "TEMPLATE"))
            {
                AddError(ValidationErrorMsgs.VALERROR_INVALIDNAME, errorType);
                success = false;
            }

            // Checks every IED in the SCL, not only the validated one. Any name appearing twice
            // gives one error, reported as Error in both modes.
            if (ied.RelatedSCL.IED.Select(ied_aux => ied_aux.name).ToList().GetDuplicates().Any())
            {
                AddError(ValidationErrorMsgs.VALERROR_DUPLICATEDNAME, ErrorType.Error);
                success = false;
            }
            // The walk runs even if the checks above failed, so one run reports every problem
            // found.
            success &= PerformIEDValidation(ied);

            return success;
        }

        /// <summary>
        /// Walks subnetworks, then each access point's logical devices, and finally compares the
        /// accumulated counters with the limits in the IED's Services section and in the referenced
        /// GOOSE and SMV maxExtRef attributes.
        /// </summary>
        private bool PerformIEDValidation(Models.IED ied)
        {
            bool success = true;

            //Common validations
            if (ied == null)
            {
                AddError(ValidationErrorMsgs.VALERROR_NULLIEDPOINTER, ErrorType.Error);
                return false;
            }

            //SubNetwork empty
            foreach (tSubNetwork subnet in ied.RelatedSCL.GetAllSubnetworks())
            {
                // A subnetwork whose ConnectedAP is null has no connected access point and is
                // reported by name.
                if(subnet.ConnectedAP == null)
                {
                    AddError(ValidationErrorMsgs.VALERROR_SUBNETWORKEMPTY + subnet.name.ToString(),errorType);
                    success = false;
                }
            }

            //IED's LDevices validation
            List<string> accessPointNamesList = new List<string>();

            // Access point state is per AP: the LPHD, other-system-node and SettingControl flags
            // start over for each access point.
            foreach (tAccessPoint ap in this.tIED.AccessPoint)
            {
                currentAP = ap;
                bool hasLPHD = false;
                bool hasLogicalNodes = false;
                bool hasSettingControl = false;

                //Check duplicated AP names within the same IED
                if (!String.IsNullOrEmpty(ap.name))
                {
                    // A repeated non-empty AP name is reported once per repeat; the first
                    // occurrence is kept in the list for later comparisons.
                    if (accessPointNamesList.Contains(ap.name))
                    {
                        AddError(ValidationErrorMsgs.VALERROR_DUPLICATEDAPNAME + "'" + ap.name + "'.", ErrorType.Error);
                    }
                    else accessPointNamesList.Add(ap.name);
                }
                
                HashSet<string> ldevicesNamesList = new HashSet<string>();
                //Each AP can have several LDevices
                if (ap.Server != null)
                {
                    // Only the first Server of an access point is walked; further Server entries
                    // are not checked.
                    foreach (tLDevice lDevice in ap.Server[0].LDevice)
                    {
                        bool hasLogicalNodesInLD = false;
                        bool hasLogicalNodesInLD_aux;
                        bool settingControlInLD;

                        if (lDevice != null)
                        {
                            // Limits the combined length of the IED name and the LD inst. For
                            // example, a 10-character IED name with a 55-character inst gives 65,
                            // which is over 64.
                            if (tIED.name.Length + lDevice.inst.Length > 64)
                            {
                                AddError(ValidationErrorMsgs.VALERROR_IEDNAMEINSTMAXLENGTHEXCEEDED + "'" + lDevice.inst + "'.", ErrorType.Error);
                                success = false;
                            }

                            if (!String.IsNullOrEmpty(lDevice.ldName))
                            {
                                // The name set is created per access point, so the same ldName
                                // under two different access points is not reported.
                                if (ldevicesNamesList.Contains(lDevice.ldName))
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_DUPLICATEDLDNAME + "'" + lDevice.ldName + "'.", ErrorType.Error);
                                    success = false;
                                }
                                else ldevicesNamesList.Add(lDevice.ldName);
                            }

                            // The first out value is the LD's LPHD flag and is ORed into hasLPHD.
                            // The second reports other logical nodes whose class starts with 'L'.
                            // The third reports a SettingControl in the LD's LN0.
                            success &= PerformLDeviceValidation(lDevice, out hasLogicalNodesInLD_aux, out hasLogicalNodesInLD, out settingControlInLD);
                            hasLPHD |= hasLogicalNodesInLD_aux;

                            // The first LD with such nodes sets hasLogicalNodes. Every later LD in
                            // the same access point that also has them adds one error.
                            if (hasLogicalNodesInLD)
                            {
                                if (hasLogicalNodes)
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_ALLLOGICALNODESINSAMELDEVICE, errorType);
                                    success = false;
                                }
                                hasLogicalNodes = true;
                            }

                            // Works like the check above: a second LD with a SettingControl in the
                            // same access point is an error in both modes.
                            if(settingControlInLD)
                            {
                                if(hasSettingControl)
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_SETTINGCONTROLISUNIQUE, ErrorType.Error);
                                    success = false;
                                }
                                hasSettingControl = true;
                            }
                        }                   
                    }
                    // Checked once per access point with a server, after all its LDs: at least one
                    // of them must hold an LPHD.
                    if (!hasLPHD)
                    {
                        AddError(ValidationErrorMsgs.VALERROR_MISSEDLPHD, ErrorType.Error);
                        success = false;
                    }
                }
            }

            // lnLGOSnumber counts LGOS nodes across all access points; 101 or more triggers the
            // message with the actual count.
            if (lnLGOSnumber > DEF_LGOSMAXNUMBER)
            {
                AddError(ValidationErrorMsgs.VALERROR_LGOSNUMBEREXCEEDED + lnLGOSnumber.ToString(), errorType);
                success = false;
            }

            // Each service limit is enforced only when the IED declares it. A missing
            // ConfReportControl, GOOSE, ConfDataSet or ConfLogControl element means no upper bound
            // for that count.
            if(this.tIED.Services.ConfReportControl != null)
            {
                uint rcbMaxNumber = this.tIED.Services.ConfReportControl.max;
                if (rcbNumber > rcbMaxNumber)
                {
                    AddError(ValidationErrorMsgs.VALERROR_RCBSMAXLIMITEXCEEDED + rcbNumber.ToString() + "/" + rcbMaxNumber.ToString() + ".", errorType);
                    success = false;
                }
            }

            if(this.tIED.Services.GOOSE != null)
            {
                uint gseMaxNumber = this.tIED.Services.GOOSE.max;
                if (gseNumber > gseMaxNumber)
                {
                    AddError(ValidationErrorMsgs.VALERROR_GCBSMAXLIMITEXCEEDED + gseNumber.ToString()+"/"+ gseMaxNumber.ToString() + ".", errorType);
                    success = false;
                }
            }
            
            if(this.tIED.Services.ConfDataSet != null)
            {
                uint datasetMaxNumber = this.tIED.Services.ConfDataSet.max;
                if (datasetNumber > datasetMaxNumber)
                {
                    AddError(ValidationErrorMsgs.VALERROR_DSMAXNUMBEREXCEEDED + datasetNumber.ToString() + "/" + datasetMaxNumber.ToString() + ".", errorType);
                    success = false;
                }
            }

            if(this.tIED.Services.ConfLogControl != null)
            {
                uint logControlMaxNumber = this.tIED.Services.ConfLogControl.max;
                if (logControlNumber > logControlMaxNumber)
                {
                    AddError(ValidationErrorMsgs.VALERROR_LOGCONTROLMAXNUMBEREXCEEDED + logControlNumber.ToString()+"/"+logControlMaxNumber.ToString() + ".", errorType);
                    success = false;
                }
            } 

            //EXTREF NUMBER CHECK
            Models.Attrib gooseMaxExtRefAttrib = DataOperators.GetReferencedElement("%$.Features.61850Limits.Services.GOOSEsIN.maxExtRef%", ied, false, true) as Models.Attrib;
            // The GOOSE ExtRef limit is read from an attribute found by reference path in the IED
            // model. If the attribute or its value is missing, the result is an Error in both
            // modes, even when no GOOSE ExtRef exists.
            if (gooseMaxExtRefAttrib != null && gooseMaxExtRefAttrib.Value != null)
            {
                // uint.Parse throws for a value that is not a non-negative whole number, so a
                // malformed limit ends the run with an exception instead of a message.
                uint gooseMaxExtRef = uint.Parse(gooseMaxExtRefAttrib._value);
                if (gooseExtrefNumber > gooseMaxExtRef)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFMAXNUMEXCEEDED + "(" + gooseMaxExtRef.ToString() + ").", errorType);
                    success = false;
                }
            }
            else
            {
                // Reported as Error even in edit mode, unlike the over-limit case above.
                AddError(ValidationErrorMsgs.VALERROR_EXTREFMAXNUMUNKNOWN, ErrorType.Error);
                success = false;
            }

            // The SMV limit works like the GOOSE one. Here, though, a missing attribute is only an
            // error when the IED declares SupSubscription with maxSv above zero.
            Models.Attrib smvMaxExtRefAttrib = DataOperators.GetReferencedElement("%$.Features.61850Limits.Services.SMVsIn.maxExtRef%", ied, false, true) as Models.Attrib;
            if (smvMaxExtRefAttrib != null && smvMaxExtRefAttrib.Value != null)
            {
                uint smvMaxExtRef = uint.Parse(smvMaxExtRefAttrib._value);
                if (smvExtrefNumber > smvMaxExtRef)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFSMVMAXNUMEXCEEDED + "(" + smvMaxExtRef.ToString() + ").", errorType);
                    success = false;
                }

                // With maxSv declared as zero, any accepted SMV ExtRef is reported, independently
                // of the maxExtRef comparison above.
                if (this.tIED.Services.SupSubscription != null && this.tIED.Services.SupSubscription.maxSv == 0 && smvExtrefNumber > 0)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFSMVNOTALLOWED, errorType);
                    success = false;
                }
            }
            else
            {
                // No SMV maxExtRef attribute while maxSv > 0 means the limit cannot be checked;
                // this reuses the exceeded message without a count.
                if (this.tIED.Services.SupSubscription != null && this.tIED.Services.SupSubscription.maxSv > 0)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFSMVMAXNUMEXCEEDED, ErrorType.Error);
                    success = false;
                }
            }


            //EXTREF SUBSCRIPTION NUMBER CHECK
            if (this.tIED.Services.SupSubscription != null)
            {
                // Subscriptions are counted as distinct source control blocks, not ExtRefs. Ten
                // ExtRefs reading from two GCBs count as 2.
                gooseSubscriptionsNumber = gseControlList.Count();
                uint maxGoosesAllowed = this.tIED.Services.SupSubscription.maxGo;
                
                // With maxGo = 0 and two subscribed GCBs, both this message and the over-limit one
                // below are added, since 2 > 0 also holds there.
                if ((maxGoosesAllowed <= 0) && (gooseSubscriptionsNumber > 0))
                {
                    AddError(ValidationErrorMsgs.VALERROR_GOOSESERVICETYPENOTALLOWED , ErrorType.Error);
                    success = false;
                }

                if (gooseSubscriptionsNumber > maxGoosesAllowed)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFGOOSESUBSCRIPTIONSMAXNUMBEREXCEEDED + gooseSubscriptionsNumber.ToString() + "/" + maxGoosesAllowed.ToString() + ".", errorType);
                    success = false;
                }

                smvSuscriptionNumber = smvControlList.Count();
                uint maxSVssAllowed = this.tIED.Services.SupSubscription.maxSv;

                // maxSv bounds both the distinct SV control blocks subscribed and the number of
                // LSVS nodes. The message shows the SV block count even when only the LSVS count
                // exceeds the limit.
                if (smvSuscriptionNumber > maxSVssAllowed || lsvNumber > maxSVssAllowed)
                {
                    AddError(ValidationErrorMsgs.VALERROR_EXTREFSMVSUBSCRIPTIONSMAXNUMBEREXCEEDED + smvSuscriptionNumber.ToString() + "/" + maxSVssAllowed.ToString() + ".", errorType);
                    success = false;
                }
            }

            // smvNumber counts SampledValueControl blocks this IED publishes, which is separate
            // from the SMV subscriptions above.
            if (this.tIED.Services.SMVsc != null)
            {
                uint maxSMVsAllowed = this.tIED.Services.SMVsc.max;

                if (smvNumber > maxSMVsAllowed)
                {
                    AddError(ValidationErrorMsgs.VALERROR_SMVCSMAXLIMITEXCEEDED + smvNumber.ToString() + "/" + maxSMVsAllowed.ToString() + ".", errorType);
                    success = false;
                }
            }




            return success;
        }

        /// <summary>
        /// Validates LN0 first, which sets currentLN and decides whether the LD is a root LD, then
        /// each LN. It returns three flags to the AP level: whether an LPHD was found, whether
        /// other 'L'-class system nodes were found, and whether LN0 has a SettingControl.
        /// </summary>
        private bool PerformLDeviceValidation(tLDevice lDevice , out bool hasLPHD, out bool hasLogicalNodes,out bool hasSettingControl)
        {
            currentLD = lDevice;

            bool success = true;
            hasLPHD = false;
            hasLogicalNodes = false;
            hasSettingControl = false;
            bool isRootLD;

            // A null LD returns true with all three flags false, so it affects nothing at the AP
            // level.
            if (lDevice == null) return true;


            // isRootLD comes from LN0's GrRef DOI and must be known before the LPHD checks in the
            // loop below.
            success &= PerformLN0Validation(lDevice.LN0, out isRootLD);
            if(lDevice.LN0.SettingControl != null)
            {
                hasSettingControl = true;
            }

            foreach (tLN ln in lDevice.LN)
            {
                if (ln != null)
                {
                    // Only logical nodes whose class starts with 'L' feed the LGOS, LSVS and LPHD
                    // bookkeeping. All nodes, whatever their class, still get PerformLNValidation
                    // below.
                    if(ln.lnClass[0] == 'L')
                    {
                        if(ln.lnClass == "LGOS")
                        {
                            lnLGOSnumber++;
                        }

                        if(ln.lnClass == "LSVS")
                        {
                            lsvNumber++;
                        }

                        // An LPHD must sit in a root LD, appear once per LD and have no prefix;
                        // each rule adds its own Error.
                        if (ln.lnClass == "LPHD")
                        {
                            if (!isRootLD)
                            {
                                AddError(ValidationErrorMsgs.VALERROR_LPHDONLYINROOTLD + "'" + lDevice.inst + "'.", ErrorType.Error);
                                success = false;
                            }

                            if (hasLPHD)
                            {
                                AddError(ValidationErrorMsgs.VALERROR_DUPLICATEDLPHDINLDEVICE + "'" + lDevice.inst + "'.", ErrorType.Error);
                                success = false;
                            }
                            hasLPHD = true;

                            if (!String.IsNullOrEmpty(ln.prefix))
                            {
                                AddError(ValidationErrorMsgs.VALERROR_LPHDCANNOTHAVEPREFIX, ErrorType.Error);
                                success = false;
                            }
                        }
                        else hasLogicalNodes = true;
                    }
                    success &= PerformLNValidation(ln);
                }
            }

            // After the loop, a root LD without an LPHD is reported with the mode-dependent
            // severity.
            if(isRootLD)
            {
                if(!hasLPHD) { AddError(ValidationErrorMsgs.VALERROR_MISSINGLPHDINROOTLDEVICE + "'" + lDevice.inst + "'.", errorType); success = false; }
            }

            return success;
        }

        /// <summary>
        /// Checks LN0's DOIs for the mandatory NamPlt/configRev, Beh and Health objects. It derives
        /// isRootLD, validates inputs and all LN0 control blocks and datasets, and checks the
        /// SettingControl ranges.
        /// </summary>
        private bool PerformLN0Validation(tLN0 ln0 , out bool isRootLD)
        {
            currentLN = ln0;

            bool success = true;
            bool hasNameplateNode = false;
            bool hasConfigRev = false;
            bool hasBeh = false;
            bool hasLoc = false;
            bool hasLocSta = false;
            bool hasHealth = false;
            // An LD counts as root unless its GrRef DOI carries a setSrcRef DAI. An LN0 without
            // GrRef is therefore root.
            isRootLD = true;

            // A null LN0 returns at once.
            if (ln0 == null) return true;

            // The LN0's type is looked up once; each DOI below is matched to a DO of this type to
            // find the DO type it is validated against.
            tLNodeType lnodetype = targetIED.RelatedSCL.DataTypeTemplates.GetLNodeType(ln0.lnType);

            foreach (tDOI doi in ln0.DOI ?? new tDOI[0])
            {
                if (doi != null)
                {
                    // Only the first NamPlt DOI decides hasConfigRev. A later NamPlt matches none
                    // of the branches and is only type-checked.
                    if(!hasNameplateNode && doi.name == "NamPlt")
                    {
                        hasNameplateNode = true;
                        hasConfigRev = doi.GetDAI("configRev") != null;
                    }
                    else if(doi.name == "Beh")
                    {
                        hasBeh = true;
                    }
                    else if (doi.name == "LocSta")
                    {
                        hasLocSta = true;
                    }
                    else if(doi.name == "Loc")
                    {
                        hasLoc = true;
                    }
                    else if(doi.name == "GrRef")
                    {
                        // Any setSrcRef DAI under GrRef, whatever its value, makes this LD
                        // non-root. The value itself is checked in PerformDAIValidation.
                        isRootLD = doi.GetDAI("setSrcRef") == null;
                    }
                    else if(doi.name == "Health")
                    {
                        hasHealth = true;
                    }
                    // Single requires exactly one DO of the DOI's name in the LN type; a DOI
                    // without a matching DO, or a type with two, throws instead of adding a
                    // message.
                    tDO lnodetype_do = lnodetype.DO.Single(tdo => tdo.name == doi.name);
                    tDOType dotype = targetIED.RelatedSCL.DataTypeTemplates.GetDOType(lnodetype_do.type);
                    success &= PerformDOIValidation(doi, dotype);
                }
            }

            // Inputs are checked before the control blocks. The message index captured inside
            // PerformInputsValidation must then cover only this LN0's ExtRef messages.
            success &= PerformInputsValidation(ln0);

            // Root LDs must carry a Health DOI in LN0; non-root LDs skip this rule.
            if(isRootLD)
            {
                if (!hasHealth)
                {
                    AddError(ValidationErrorMsgs.VALERROR_HEALTHMANDATORYINROOTLN0S + "'" + GetPath(ln0) + "'.", ErrorType.Error);
                    success = false;
                }
            }

            // The message depends on what is missing. Without NamPlt the NamPlt message is added;
            // with NamPlt but no configRev DAI the configRev message is added. Only one of the two
            // is ever added per LN0.
            if (!hasConfigRev)
            {
                if(!hasNameplateNode)
                {
                    AddError(ValidationErrorMsgs.VALERROR_LN0MUSTHAVENAMPLT, ErrorType.Error);
                }
                else
                {
                    AddError(ValidationErrorMsgs.VALERROR_LN0MUSTHAVECONFIGREV, ErrorType.Error);
                }
                success = false;
            }

            if(!hasBeh)
            {
                AddError(ValidationErrorMsgs.VALERROR_LNMUSTHAVEBEH + "'" + GetPath(ln0) + "'.", ErrorType.Error);
                success = false;
            }

            // LocSta without Loc uses the mode-dependent severity here, while the same rule in
            // PerformLNValidation is always an Error.
            if(hasLocSta && !hasLoc)
            {
                AddError(ValidationErrorMsgs.VALERROR_IFLOCSTAMUSTHAVELOC + "'" + GetPath(ln0) + "'.", errorType);
                success = false;
            }

            // The control block checks also increment the RCB, GCB, SV, LCB and dataset counters
            // compared at IED level.
            success &= PerformReportControlValidation(ln0);

            success &= PerformGSEControlValidation(ln0);

            success &= PerformSampledValueControlValidation(ln0);

            success &= PerformLogControlValidation(ln0);

            success &= PerformDatasetValidation(ln0);

            // When present, SettingControl must declare exactly 8 setting groups and an active
            // group from 1 to 8. For example, actSG = 0 or 9 is reported.
            if(ln0.SettingControl != null)
            {
                if(ln0.SettingControl.numOfSGs != 8)
                {
                    AddError(ValidationErrorMsgs.VALERROR_NUMOFSGSEQUALTO8 + "'" + GetPath(ln0) + "'.", ErrorType.Error);
                    success = false;
                }
                if(ln0.SettingControl.actSG < 1 || ln0.SettingControl.actSG > 8)
                {
                    AddError(ValidationErrorMsgs.VALERROR_ACTSGBETWEEN1AND8 + "'" + GetPath(ln0) + "'.", ErrorType.Error);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Checks each ReportControl's rptID, dataset reference and dataset FCs, and its ClientLN
        /// count and targets. Every RCB increments rcbNumber, whether or not it failed.
        /// </summary>
        private bool PerformReportControlValidation(tAnyLN ln)
        {
            bool success = true;
            if (ln == null) return true;
            if (ln.ReportControl == null) return success;
            foreach (tReportControl rcb in ln.ReportControl)
            {
                // A null rptID passes; only an rptID present but empty is rejected.
                if (rcb.rptID != null && rcb.rptID == "")
                {
                    AddError(ValidationErrorMsgs.VALERROR_RPTIDCANNOTBEEMPTY + "'" + GetPath(ln) + "." + rcb.name + "'.", ErrorType.Error);
                    success = false;
                }

                if (!String.IsNullOrEmpty(rcb.datSet))
                {
                    // An RCB naming a dataset in an LN with no datasets gets this message and then
                    // also the incorrect-reference message below, since the search finds nothing.
                    if (ln.DataSet == null || ln.DataSet.Length == 0)
                    {
                        AddError(ValidationErrorMsgs.VALERROR_RPTMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln) + "." + rcb.name + "'.", ErrorType.Error);
                        success = false;
                    }

                    //Only one allowed
                    bool foundDataSet = false;

                    // The first dataset whose name matches is checked and the search stops. A
                    // dataset without FCDAs is accepted here; emptiness is reported by
                    // PerformDatasetValidation.
                    foreach (tDataSet ds in ln.DataSet ?? new tDataSet[0])
                    {
                        if (ds.name == rcb.datSet)
                        {
                            foundDataSet = true;
                            if(ds.FCDA == null)
                            {
                                break;
                            }
                            foreach (tFCDA fcda in ds.FCDA)
                            {
                                // Each FCDA with FC CO, SE, SV or any FC not listed above adds one
                                // message. A dataset with three CO entries therefore yields three
                                // messages.
                                switch (fcda.fc)
                                {
                                    case tFCEnum.BL:
                                    case tFCEnum.EX:
                                    case tFCEnum.CF:
                                    case tFCEnum.DC:
                                    case tFCEnum.MX:
                                    case tFCEnum.OR:
                                    case tFCEnum.SP:
                                    case tFCEnum.SG:
                                    case tFCEnum.SR:
                                    case tFCEnum.ST:
                                        break;
                                    case tFCEnum.CO:
                                    case tFCEnum.SE:
                                    case tFCEnum.SV:
                                    default:
                                        AddError(ValidationErrorMsgs.VALERROR_RCDATASETMUSTBESTMXSPCFDCSGSRORBLEX + "'" + GetPath(ln) + "." + ds.name + "'.", errorType);
                                        success = false;
                                        break;
                                }
                            }
                            break;
                        }
                    }

                    if (!foundDataSet)
                    {
                        AddError(ValidationErrorMsgs.VALERROR_RPTINCORRECTDATSETREF + "'" + GetPath(ln) + "." + rcb.name + " = " + rcb.datSet + "'.", ErrorType.Error);
                        success = false;
                    }
                }

                // ClientLN entries are checked only when RptEnabled lists them.
                if (rcb.RptEnabled!=null && rcb.RptEnabled.ClientLN != null)
                {
                    // When the ClientLN count exceeds RptEnabled.max, only the count error is
                    // added and the individual ClientLN checks are skipped.
                    if (rcb.RptEnabled.ClientLN.Count() > rcb.RptEnabled.max)
                    {
                        AddError(ValidationErrorMsgs.VALERROR_CLIENTLNMAXNUMEXCEEDED + "'" + GetPath(ln) + "." + rcb.name + "'.", errorType);
                        success = false;
                    }
                    else
                    {
                        foreach (tClientLN clientLN in rcb.RptEnabled.ClientLN)
                        {
                            // ClientLN targets are resolved only for CID, TCF and similar files;
                            // IID and ICD skip this.
                            if (!this.isIID_ICD)
                            {
                                if (!PerformClientLNValidation(this.tIED, clientLN))
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_INVALIDCLIENTLN + "'" + GetPath(ln) + "." + rcb.name + "'. (" + clientLN.apRef + " " + clientLN.GetClientLNValue() + ").", errorType);
                                    success = false;
                                }
                            }
                        }

                    }

                }
                
                rcbNumber++;
            }

            return success;
        }

        /// <summary>
        /// Returns true only when the ClientLN resolves to an existing node in another IED of the
        /// SCL: IED by iedName, then access point, then LDevice by ldInst, then the LN by lnClass,
        /// lnInst and prefix. Any failed step gives false.
        /// </summary>
        private bool PerformClientLNValidation(tIED ied,tClientLN clientLN)
        {
            // A ClientLN whose iedName equals the validated IED's name is not resolved and yields
            // false.
            if(clientLN.iedName != ied.name)
            {
                tIED clientLN_ied = targetIED.RelatedSCL.IED.SingleOrDefault(tIed => tIed.name == clientLN.iedName);
                if (clientLN_ied != null)
                {
                    tAccessPoint clientLN_ap = null;
                    // With an empty apRef the IED's first access point is searched; otherwise the
                    // named one.
                    if (String.IsNullOrEmpty(clientLN.apRef))
                    {
                        clientLN_ap = clientLN_ied.AccessPoint.FirstOrDefault();
                    }
                    else
                    {
                        clientLN_ap = clientLN_ied.GetAP(clientLN.apRef);
                    }

                    if (clientLN_ap != null)
                    {
                        tLDevice ld = ExtMthds.GetLDevice(clientLN_ap, clientLN.ldInst);
                        if (ld != null)
                        {
                            if (ld.FindAnyLNode(clientLN.lnClass, clientLN.lnInst, clientLN.prefix) != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks that each GSEControl references an existing dataset in the same LN0 whose FCDAs
        /// all have FC ST, MX or SP. gseNumber counts every GSEControl checked.
        /// </summary>
        private bool PerformGSEControlValidation(tLN0 ln0)
        {
            bool success = true;
            if (ln0 == null) return true;
            if (ln0.GSEControl != null && ln0.GSEControl.Length != 0)
            {
                foreach (tGSEControl gse in ln0.GSEControl)
                {
                    if (String.IsNullOrEmpty(gse.datSet))
                    {
                        AddError(ValidationErrorMsgs.VALERROR_GSETMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln0) + "." + gse.name + "'.", ErrorType.Error);
                        success = false;
                    }
                    else
                    {
                        // As in the RCB check, an LN0 without datasets yields this message and
                        // then the not-found message, so two messages for one GCB.
                        if (ln0.DataSet == null || ln0.DataSet.Length == 0)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_GSETMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln0) + "." + gse.name + "'.", ErrorType.Error);
                            success = false;
                        }

                        bool foundDataSet = false;

                        foreach (tDataSet ds in ln0.DataSet ?? new tDataSet[0])
                        {
                            if (ds.name == gse.datSet)
                            {
                                foundDataSet = true;
                                if(ds.FCDA == null)
                                {
                                    break;
                                }
                                foreach (tFCDA fcda in ds.FCDA)
                                {
                                    
                                    // One message per FCDA outside ST, MX and SP, with the
                                    // mode-dependent severity.
                                    if (fcda.fc != tFCEnum.ST && fcda.fc != tFCEnum.MX && fcda.fc != tFCEnum.SP) //validity checking for GOOSE
                                    {
                                        AddError(ValidationErrorMsgs.VALERROR_GSETDATASETMUSTBESTMXSP + "'" + GetPath(ln0) + "." + ds.name + "'.", errorType);
                                        success = false;
                                    }
                                }
                                break;
                            }
                        }

                        if (!foundDataSet)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_GSEINCORRECTDATSETREF + "'" + GetPath(ln0) + "." + gse.name + " = " + gse.datSet + "'.", ErrorType.Error);
                            success = false;
                        }
                    }

                    // Counted even when the GCB failed, so the IED-level GOOSE limit sees every
                    // declared GCB.
                    gseNumber++;
                }

            }

            return success;
        }

        /// <summary>
        /// Same dataset rules as GSEControl, with the same ST, MX and SP restriction. smvNumber
        /// counts every SampledValueControl checked.
        /// </summary>
        private bool PerformSampledValueControlValidation(tLN0 ln0)
        {
            bool success = true;
            if (ln0 == null) return true;
            if (ln0.SampledValueControl != null && ln0.SampledValueControl.Length != 0)
            {
                foreach (tSampledValueControl smv in ln0.SampledValueControl)
                {
                    if (String.IsNullOrEmpty(smv.datSet))
                    {
                        AddError(ValidationErrorMsgs.VALERROR_SVCMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln0) + "." + smv.name + "'.", ErrorType.Error);
                        success = false;
                    }
                    else
                    {
                        // Unlike the GSE check, the dataset search runs only when datasets exist,
                        // so an LN0 without datasets gives one message, not two.
                        if (ln0.DataSet == null || ln0.DataSet.Length == 0)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_SVCMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln0) + "." + smv.name + "'.", ErrorType.Error);
                            success = false;
                        }
                        else
                        {
                            bool foundDataSet = false;

                            foreach (tDataSet ds in ln0.DataSet)
                            {
                                if (ds.name == smv.datSet)
                                {
                                    foundDataSet = true;

                                    if(ds.FCDA == null)
                                    {
                                        break;
                                    }

                                    foreach (tFCDA fcda in ds.FCDA)
                                    {
                                        if (fcda.fc != tFCEnum.ST && fcda.fc != tFCEnum.MX && fcda.fc != tFCEnum.SP)
                                        {
                                            AddError(ValidationErrorMsgs.VALERROR_SVCDATASETMUSTBESTMXSP + "'" + GetPath(ln0) + "." + ds.name + "'.", errorType);
                                            success = false;
                                        }
                                    }
                                    break;
                                }
                            }

                            if (!foundDataSet)
                            {
                                AddError(ValidationErrorMsgs.VALERROR_SVCINCORRECTDATSETREF + "'" + GetPath(ln0) + "." + smv.name + "=" + smv.datSet + "'.", ErrorType.Error);
                                success = false;
                            }
                        }
                    }
                    // Every SV control block is counted, including those that failed, for the
                    // SMVsc limit.
                    smvNumber++;
                }

            }

            return success;
        }
        /// <summary>
        /// Checks that each LogControl's logName names a Log in the same LN and that its datSet, if
        /// given, names a dataset there. FCs are not restricted for logs. Every LogControl
        /// increments logControlNumber.
        /// </summary>
        private bool PerformLogControlValidation(tAnyLN ln)
        {
            bool success = true;
            if (ln == null) return true;

            if (ln.LogControl != null)
            {
                foreach (tLogControl lc in ln.LogControl)
                {
                    if (!string.IsNullOrEmpty(lc.logName))
                    {
                        // SingleOrDefault throws if two Logs share the name, so logs are expected
                        // to have unique names.
                        if (ln.Log == null || ln.Log.SingleOrDefault(c => c.name == lc.logName) == null)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_LOGCONTROLMUSTBEMAPPEDTOALOG + "(" + GetPath(ln) + ")<LogControl name='" + lc.name + "' logName='" + lc.logName + "'>", ErrorType.Error);
                            success = false;
                        }
                    }

                    if (!String.IsNullOrEmpty(lc.datSet))
                    {
                        if (ln.DataSet == null || ln.DataSet.Length == 0)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_LCBTMUSTHAVEVALIDDATSETREF + "'" + GetPath(ln) + "." + lc.name + "'.", ErrorType.Error);
                            success = false;
                        }

                        // Only the name is matched; the dataset's contents are left to
                        // PerformDatasetValidation.
                        bool foundDataSet = false;

                        foreach (tDataSet ds in ln.DataSet ?? new tDataSet[0])
                        {
                            if (ds.name == lc.datSet)
                            {
                                foundDataSet = true;
                                break;
                            }
                        }

                        if (!foundDataSet)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_LCBINCORRECTDATSETREF + "'" + GetPath(ln) + "." + lc.name + " = " + lc.datSet + "'.", ErrorType.Error);
                            success = false;
                        }
                    }

                    logControlNumber++;
                }
            }

            return success;
        }

        /// <summary>
        /// Checks every dataset in the LN for name length, non-empty content, FCDA count against
        /// maxAttributes, mandatory FCDA fields, forbidden FCs and FCDA resolution in the SCL.
        /// </summary>
        private bool PerformDatasetValidation(tAnyLN ln)
        {
            bool success = true;
            if (ln == null) return true;

            if (ln.DataSet == null || ln.DataSet.Length == 0) return true;

            foreach (tDataSet ds in ln.DataSet)
            {
                // Counted before any check, so datasets with errors still count toward the
                // ConfDataSet limit.
                datasetNumber++;

                if (!String.IsNullOrEmpty(ds.name))
                {
                    if (ds.name.Length > DEF_DATASETNAMEMAXLENGTH)
                    {
                        AddError(ValidationErrorMsgs.VALERROR_DSNAMEMAXLENGTHEXCEEDED + "'" + GetPath(ln) + "." + ds.name + "'.", ErrorType.Error);
                        success = false;
                    }
                }

                // A dataset for which AnyAndNotNull reports no FCDAs gets the empty-dataset error,
                // and its FCDAs are not examined further.
                if (!ds.FCDA.AnyAndNotNull())
                {
                    AddError(ValidationErrorMsgs.VALERROR_DATASETEMPTY + "'" + GetPath(ln) + "." + ds.name + "'.", ErrorType.Error);
                    success = false;
                }
                else
                {
                    if(this.tIED.Services.ConfDataSet != null)
                    {
                        // maxAttributes bounds the FCDAs per dataset. For example, with
                        // maxAttributes 60 a dataset of 61 FCDAs is reported as (61/60).
                        uint FCDAmaxNum = this.tIED.Services.ConfDataSet.maxAttributes;
                        
                        if (ds.FCDA.Length > FCDAmaxNum)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_DSFCDASMAXNUMBEREXCEEDED + "(" + ds.FCDA.Length + "/" + FCDAmaxNum + ")'" + "'" + GetPath(ln) + "." + ds.name + "'.", ErrorType.Error);
                            success = false;
                        }
                    }

                    foreach (tFCDA fcda in ds.FCDA)
                    {
                        // Each FCDA is checked on its own, so one dataset can produce one message
                        // per FCDA and rule.
                        if (String.IsNullOrEmpty(fcda.ldInst) || String.IsNullOrEmpty(fcda.lnClass) || String.IsNullOrEmpty(fcda.doName))
                        {
                            AddError(ValidationErrorMsgs.VALERROR_FCDASMUSTHAVELDINSTLNCLASSDONAME + "'" + GetPath(ln) + "." + ds.name + "'.", ErrorType.Error);
                            success = false;
                        }

                        if (fcda.fc == tFCEnum.SE || fcda.fc == tFCEnum.CO)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_DATASETCANNOTBESECO + "'" + GetPath(ln) + "." + ds.name + "'.", errorType);
                            success = false;
                        }

                        // CheckFCDA tests the FCDA against the whole SCL; failures name the FCDA
                        // by the path GetFCDAPath builds.
                        if (!fcda.CheckFCDA(targetIED.RelatedSCL))
                        {
                            AddError(ValidationErrorMsgs.VALERROR_INVALIDFCDA + "'" + GetPath(ln) + "." + ds.name + ".FCDA[" + fcda.GetFCDAPath() + "]'.", errorType);
                            success = false;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Validates every ExtRef of an LN, rejects duplicates, resource conflicts and, outside
        /// edit mode, late-binding ExtRefs, and counts accepted GOOSE and SMV ExtRefs. On failure
        /// it groups this LN's messages under a header and, in edit mode, removes the invalid
        /// ExtRefs.
        /// </summary>
        private bool PerformInputsValidation(tAnyLN ln)
        {
            bool success = true;
            int errorFlags = 0;
            // All ExtRefs of the SCL, used below to tell whether an ExtRef appears more than once
            // or collides with another on resources.
            List<tExtRef> extrefsFound = targetIED.RelatedSCL.GetAllExtRefs();

            if (ln == null || ln.Inputs == null || ln.Inputs.ExtRef == null) return true;

            // The invalid list holds only this LN's ExtRefs, which ProcessInvalidExtrefs later
            // reports and removes.
            InvalidExtRefList.Clear();

            // Index where this LN's ExtRef messages begin; ProcessInvalidExtrefs inserts its
            // header at this position.
            int numMsg = validationErrorMessages.Count();

            // Ordering by IsQ puts ExtRefs without the q attribute (false) before q ones (true). A
            // q ExtRef's check then sees whether its non-q partner has already been marked
            // invalid.
            foreach (tExtRef extRef in ln.Inputs.ExtRef.ToList().OrderBy(at => at.IsQ()))
            {
                bool addToExtRefs = true;
                if (!PerformExtRefValidation(extRef, ln))
                {
                    success = false;
                    addToExtRefs = false;
                    InvalidExtRefList.Add(extRef);
                    errorFlags |= INVALIDEXTREF;
                }
                else
                {
                    bool isQ = extRef.IsQ();
                    bool usesResource = extrefsFound.AnyExtRefUsesResources(extRef);

                    // A valid ExtRef is accepted only when exactly one ExtRef in the whole SCL
                    // compares equal to it, namely itself. A non-q ExtRef must also not have
                    // resources already used by others, according to AnyExtRefUsesResources.
                    // Otherwise it becomes invalid with a warning.
                    if ((isQ || !usesResource) && extrefsFound.Count(extr => extRef.CompareExtRef(extr, false,false)) == 1)
                    {
                        // IsLaterBindings runs first and records every late-binding ExtRef even in
                        // edit mode or for IID/ICD. The ExtRef is rejected only outside edit mode
                        // in a CID-type file.
                        if (IsLaterBindings(extRef, ln) && (!FlagEditMode && !isIID_ICD))
                        {
                            success = false;
                            addToExtRefs = false;
                            AddError(extRef.ToXElement(true).ToString(), ErrorType.LaterBinding);
                            errorFlags |= EXTREF_LATEBINDING;
                        }
                    }
                    else
                    {
                        // Duplicate or resource-sharing ExtRefs are treated like invalid ones:
                        // logged as XML, flagged and eligible for removal in edit mode.
                        success = false;
                        addToExtRefs = false;
                        InvalidExtRefList.Add(extRef);
                        AddError(extRef.ToXElement(true).ToString(), ErrorType.Warning);
                        errorFlags |= INVALIDEXTREF;
                    }              
                }

                // Only accepted ExtRefs count toward the GOOSE and SMV limits. A specified service
                // type other than GOOSE or SMV is an error; an unspecified one is neither counted
                // nor reported.
                if (addToExtRefs)
                {
                    if (extRef.serviceType == tServiceType.SMV)
                    {
                        smvExtrefNumber++;
                    }
                    else if (extRef.serviceType == tServiceType.GOOSE)
                    {
                        gooseExtrefNumber++;
                    }
                    else
                    {
                        if (extRef.serviceTypeSpecified)
                        {
                            AddError(ValidationErrorMsgs.VALERROR_EXTREFSERVICETYPENOTALLOWED + "(" + extRef.serviceType.ToString() + ") " + GetPath(ln) + ".Inputs.ExtRef[" + extRef.srcLDInst + "/" + extRef.srcLNClass + "/" + extRef.srcCBName + "].", ErrorType.Error);
                            success = false;
                        }
                    }
                }
            }

            // A failure caused only by a disallowed service type leaves errorFlags at zero, so no
            // header is inserted and nothing is removed.
            if (!success)
            {
                if (errorFlags != 0)
                {
                    ProcessInvalidExtrefs(ln, numMsg, errorFlags);
                }

            }

            return success;
        }

        
        /// <summary>
        /// Checks an LN's prefix and inst length, its DOIs with Beh, LocSta and Loc bookkeeping,
        /// inputs, report and log controls and datasets. GSE and SV controls are checked only in
        /// LN0.
        /// </summary>
        private bool PerformLNValidation(tLN ln)
        {
            currentLN = ln;

            bool success = true;
            bool hasBeh = false;
            bool hasLoc = false;
            bool hasLocSta = false;

            if (ln == null) return true;

            // The prefix and inst together may have at most 12 characters. For example, a
            // 4-character prefix with a 9-character inst gives 13 and is reported.
            if ((ln.prefix.Length + ln.inst.Length) > 12)
            {
                AddError(ValidationErrorMsgs.VALERROR_LNPREFIXINSTMAXLENGTHEXCEEDED + "'" + GetPath(ln) + "'.", ErrorType.Error);
                success = false;
            }

            tLNodeType lnodetype = targetIED.RelatedSCL.DataTypeTemplates.GetLNodeType(ln.lnType);

            if (ln.DOI != null)
            {
                foreach (tDOI doi in ln.DOI)
                {
                    if (doi != null)
                    {
                        if (doi.name == "Beh")
                        {
                            hasBeh = true;
                        }
                        else if (doi.name == "LocSta")
                        {
                            hasLocSta = true;
                        }
                        else if (doi.name == "Loc")
                        {
                            hasLoc = true;
                        }
                        // As in LN0, Single throws if the LN type lacks exactly one DO with the
                        // DOI's name.
                        tDO lnodetype_do = lnodetype.DO.Single(tdo=>tdo.name==doi.name);
                        tDOType dotype = targetIED.RelatedSCL.DataTypeTemplates.GetDOType(lnodetype_do.type);
                        success &= PerformDOIValidation(doi, dotype);
                    }
                }
            }

            // Inputs are checked before the other controls so the message index taken inside
            // covers only this LN's ExtRef messages.
            success &= PerformInputsValidation(ln);

            success &= PerformReportControlValidation(ln);

            success &= PerformLogControlValidation(ln);

            success &= PerformDatasetValidation(ln);

            // Every LN except LPHD must have a Beh DOI.
            if (!hasBeh && ln.lnClass != "LPHD")
            {
                AddError(ValidationErrorMsgs.VALERROR_LNMUSTHAVEBEH + "'" + GetPath(ln) + "'.", ErrorType.Error);
                success = false;
            }

            // LocSta without Loc is an Error here in both modes, unlike the LN0 rule.
            if (hasLocSta && !hasLoc)
            {
                AddError(ValidationErrorMsgs.VALERROR_IFLOCSTAMUSTHAVELOC + "'" + GetPath(ln) + "'.", ErrorType.Error);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Validates a DOI, or an SDI passed in its place, against its DO type. It checks the
        /// custom mapping of its IntId, requires settings and controllable commands to be mapped,
        /// and rejects references already claimed by another DOI. It then checks rangeC limit
        /// order, recurses into typed SDIs and validates each DAI.
        /// </summary>
        private bool PerformDOIValidation(tDOI doi, tDOType doType)
        {
            bool success = true;
            string cdc = doType.cdc;
            bool isEmptyControlValue = false;
            string doiIntID=ExtMthds.GetIntId(doi);
            
            if (!String.IsNullOrEmpty(doiIntID))
            {
                /// Set settings and control from predefinedDOI

                var predefinedDOIs = targetIED.IEC61850Config.PredefinedDOIs.DOI;
                // A DOI with no IntId skips the mapping check. An IntId found among the predefined
                // DOIs needs no further mapping check.
                if (predefinedDOIs.Any(predefDOI => predefDOI.intId == doiIntID))
                {
                    // PredefinedDOI
                }
                else
                {
                    //Custom mapping 
                    Models.DOI d = targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d1 => d1.IntId == doiIntID);
                    // A custom mapping is valid only if a user DOI with this IntId exists and all
                    // its DAIs pass. BehsList references must all be predefined DOI ids. Other
                    // references must be empty, equal to the literal "FFFFFFFF", or the IntId of a
                    // resource in iedResources.
                    if (d != null && d.DAI.All(dai => (dai.Name == "BehsList" && dai.References.All(r => predefinedDOIs.Any(predefDOI => predefDOI.intId == r))) ||
                                                     (dai.Name != "BehsList" &&  dai.References.All(r => r == "" || iedResources.Any(res => res.IntId == r) || r == "FFFFFFFF"))))
                    {
                        // CustomMapping OK
                    }
                    else
                    {
                        //Custom mapping not OK
                        AddError(ValidationErrorMsgs.VALERROR_INVALIDDOIMAPPING + GetPath(doi) + " = " + doiIntID, errorType);
                        success = false;
                    }
                }               
            }


            //Configured check for Setting and commands
            if (CIDOperators.CDCSettingMustConfig.Contains(cdc))
            {
                // A setting CDC without an IntId is unconfigured. A command CDC counts as
                // unconfigured only when its DO type is controllable and no IntId is set.
                if (String.IsNullOrEmpty(doiIntID))
                {
                    isEmptyControlValue = true;
                }
            }
            else if (CIDOperators.CDCCommand.Contains(cdc) && doType.IsControllable())
            {
                isEmptyControlValue = String.IsNullOrEmpty(doiIntID);
            }
            
            // For settings and commands with an IntId, the references claimed are gathered and
            // each must be new to configuredStCtrlIds for this run.
            if (CIDOperators.CDCSettingMustConfig.Contains(cdc) || CIDOperators.CDCCommand.Contains(cdc))
            {
                if (!String.IsNullOrEmpty(doiIntID))
                {
                    IEnumerable<string> references = null;
                    var predefDOI = targetIED.IEC61850Config.PredefinedDOIs.DOI.SingleOrDefault(d => d.intId == doiIntID);
                    if (predefDOI != null)
                    {
                        // For a predefined DOI, its single reference is claimed only when the
                        // references text starts with "w:10" and ReferencesList has exactly one
                        // entry; otherwise nothing is claimed.
                        references = (predefDOI.references.StartsWith("w:10") && predefDOI.ReferencesList.Count == 1) ? predefDOI.ReferencesList : null;
                    }
                    else
                    {
                        var d = targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(at => at.IntId == doiIntID);
                        // For a user DOI, all non-null DAI references starting with "10" or "14"
                        // are claimed. An IntId matching no user DOI yields null and skips the
                        // loop.
                        references = d?.DAI.SelectMany(dai => dai.References).WhereNotNull().Where(at => at.StartsWith("10") || at.StartsWith("14"));
                    }

                    if (references != null)
                    {
                        foreach (string reference in references)
                        {
                            // If two DOIs both claim reference R, the first adds R to the set and
                            // the second gets the duplicate message. Within one DOI, a reference
                            // listed twice also triggers it.
                            if (configuredStCtrlIds.Contains(reference))
                            {
                                AddError(ValidationErrorMsgs.VALERROR_DUPLICATEDSETTING + GetPath(doi) + " = " + doiIntID, errorType);
                                success = false;
                            }
                            else configuredStCtrlIds.Add(reference);

                        }
                    }
                }
            }

            //Unconfigured control check
            if (isEmptyControlValue && doi.name != "Mod")
            {
                // Unconfigured setting or control DOIs are reported, except the one named Mod.
                AddError(ValidationErrorMsgs.VALERROR_SETTINGSCOMMANDSMUSTCONFIG + GetPath(doi), errorType);
                success = false;
            }

            if (doi.SDI != null)
            {
                foreach (tSDI sdiChild in doi.SDI)//Children = SDIs
                {
                    // SDIs that match an SDO of the DO type are validated recursively with the
                    // SDO's own DO type.
                    tSDO tSDOChild = doType.Items.OfType<tSDO>().SingleOrDefault(tsdo=>tsdo.name==sdiChild.name);
                    if (tSDOChild != null)
                    {
                        tDOType sdoType = targetIED.RelatedSCL.DataTypeTemplates.GetDOType(tSDOChild.type);
                        success &= PerformDOIValidation(sdiChild, sdoType);
                    }
                    else
                    {
                        // An SDI without a matching SDO is only checked when it is named rangeC.
                        if(sdiChild.name == "rangeC")
                        {
                            // Any failure to find or parse one of the six limits throws into the
                            // empty catch. The order check is then skipped and no message is
                            // added.
                            try
                            {
                                // Each limit is read from the first value of the 'f' DAI under the
                                // named SDI and parsed with the invariant culture, so "12.5" is
                                // read as twelve and a half on any system locale.
                                float rangeCMax      = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "max"), "f"), 0), CultureInfo.InvariantCulture);
                                float rangeCHHLim    = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "hhLim"), "f"), 0), CultureInfo.InvariantCulture);
                                float rangeCHLim     = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "hLim"), "f"), 0), CultureInfo.InvariantCulture);
                                float rangeCLLim     = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "lLim"), "f"), 0), CultureInfo.InvariantCulture);
                                float rangeCLLLim    = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "llLim"), "f"), 0), CultureInfo.InvariantCulture);
                                float rangeCMin      = float.Parse(ExtMthds.GetValue(ExtMthds.GetDAI(ExtMthds.GetSDI(sdiChild, "min"), "f"), 0), CultureInfo.InvariantCulture);

                                // Limits must not decrease from min through llLim, lLim, hLim and
                                // hhLim to max. For example, 0, 10, 20, 80, 90, 100 passes, while
                                // lLim 30 with hLim 25 is reported.
                                if (rangeCMin > rangeCLLLim ||
                                    rangeCLLLim > rangeCLLim ||
                                    rangeCLLim > rangeCHLim ||
                                    rangeCHLim > rangeCHHLim ||
                                    rangeCHHLim > rangeCMax)
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_INVALIDRANGECVALUES + GetPath(doi), errorType);
                                    success = false;
                                }
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }

            if (doi.DAI != null)
            {
                foreach (tDAI dai in doi.DAI)
                {
                    // DAIs are passed the CDC of the DO being checked; for SDIs this is the SDO
                    // type's CDC.
                    success &= PerformDAIValidation(dai, doi, cdc);
                }
            }
            return success;
        }

        /// <summary>
        /// Checks the reference DAIs (setSrcRef, setSrcCB, setTstRef, setTstCB) of DOIs whose CDC
        /// is ORG. Other CDCs and DAI names always pass.
        /// </summary>
        private bool PerformDAIValidation(tDAI dai, tDOI parentDOI, string cdc)
        {
            bool success = true;
            if (dai == null || parentDOI == null) return success;

            // For ORG DOIs, every non-empty value of the four reference DAIs is checked for
            // length; only setSrcRef values are also resolved.
            if (cdc == "ORG")
            {
                if (dai.name == "setSrcRef" || dai.name == "setSrcCB" || dai.name == "setTstRef" || dai.name == "setTstCB")
                {
                    if (dai.Val != null)
                    {
                        foreach (tVal val in dai.Val)
                        {
                            if (!String.IsNullOrEmpty(val.Value))
                            {
                                // Values over 128 characters are rejected and not resolved
                                // further.
                                if (val.Value.Length > 128)
                                {
                                    AddError(ValidationErrorMsgs.VALERROR_REFERENCEEXCEEDSMAXLENGTH + "'" + val.Value + "'", errorType);
                                    success = false;
                                }
                                else
                                {
                                    if (dai.name == "setSrcRef")
                                    {
                                        // GoCBRef and SvCBRef sources must name an existing GOOSE
                                        // or SV control block in another IED of the SCL; IID and
                                        // ICD files skip this.
                                        if (parentDOI.name == "GoCBRef" && !this.isIID_ICD)
                                        {
                                            if (this.GetReferencedControlBlock(val.Value, this.tIED, parentDOI.name) == null)
                                            {
                                                AddError(ValidationErrorMsgs.VALERROR_NONEXISTENTREFERENCE + GetPath(parentDOI) + ".setSrcRef='" + val.Value + "'", errorType);
                                                success = false;
                                            }
                                        }
                                        if (parentDOI.name == "SvCBRef" && !this.isIID_ICD)
                                        {
                                            if (this.GetReferencedControlBlock(val.Value, this.tIED, parentDOI.name) == null)
                                            {
                                                AddError(ValidationErrorMsgs.VALERROR_NONEXISTENTREFERENCELSVS + GetPath(parentDOI) + ".setSrcRef='" + val.Value + "'", errorType);
                                                success = false;
                                            }
                                        }
                                        // GrRef's setSrcRef must equal "@" followed by the inst of
                                        // an LD in the current access point's first server. For
                                        // example, "@LD1" passes when an LD with inst LD1 exists.
                                        // Two LDs with the same inst make SingleOrDefault throw.
                                        if (parentDOI.name == "GrRef"&& currentAP.Server[0].LDevice.SingleOrDefault(ld=> val.Value=="@" + ld.inst) == null)
                                        {
                                            AddError(ValidationErrorMsgs.VALERROR_VALUEISNOTAVALIDREF+ GetPath(parentDOI) +".setSrcRef = '" + val.Value + "'", errorType);
                                            success = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return success;
        }

        #endregion
        #region Utilities

        /// <summary>
        /// Resolves a reference of the form "LD/LNclass.CBname" to a GSE or SV control block in any
        /// IED other than the given one. It returns null for a malformed path, for a doiName other
        /// than GoCBRef or SvCBRef, or when nothing matches.
        /// </summary>
        private tControl GetReferencedControlBlock(string controlRefPath, tIED ied, string doiName)
        {
            if (ied == null) return null;

            string localLDevInstName;
            string lnClassName;
            string gseControlName;
            string targetPath = controlRefPath;

            if (String.IsNullOrEmpty(targetPath)) return null;

            // The LD part must be at least one character before the first '/'. For example,
            // "IED2LD1/LLN0.Gcb1" gives LD part "IED2LD1" and remainder "LLN0.Gcb1".
            int idx = targetPath.IndexOf('/');
            if (idx < 1) return null;
            localLDevInstName = targetPath.Substring(0, idx);
            targetPath = targetPath.Substring(idx + 1);

            if (localLDevInstName == "") return null;

            // The remainder is split at its first '.', so "LLN0.Gcb1" gives class "LLN0" and
            // control block name "Gcb1". Any further dots stay in the name.
            idx = targetPath.IndexOf('.');
            if (idx < 1) return null;
            lnClassName = targetPath.Substring(0, idx);
            gseControlName = targetPath.Substring(idx + 1);

            if (lnClassName == "" || gseControlName == "") return null;


            // The given IED is skipped by reference comparison, so a control block in the
            // validated IED itself never matches.
            foreach (tIED ied_aux in targetIED.RelatedSCL.IED)
            {
                if (ied_aux != ied)
                {
                    foreach (tAccessPoint ap in ied_aux.AccessPoint)
                    {
                        if (ap.Server != null)
                        {
                            foreach (tServer server in ap.Server)
                            {
                                foreach (tLDevice ld in server.LDevice)
                                {
                                    // The LD part may be the bare inst or the IED name joined
                                    // directly with the inst. With IED "IED2" and inst "LD1", both
                                    // "LD1" and "IED2LD1" match.
                                    if (ld.inst == localLDevInstName || ied_aux.name + ld.inst == localLDevInstName)
                                    {
                                        if (ld.LN0.lnClass == lnClassName)
                                        {
                                            tControl tControl = null;

                                            // Only LN0 is searched: the class part must equal
                                            // LN0's lnClass. The first match in SCL order is
                                            // returned.
                                            if(doiName == "GoCBRef")
                                            {
                                                tControl = ld.LN0.GetGSEControl( gseControlName);
                                            }
                                            if(doiName == "SvCBRef")
                                            {
                                                tControl = ld.LN0.GetSVControl(gseControlName);
                                            }

                                            if (tControl != null)
                                            {
                                                return tControl;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Builds a readable path for messages by recursion: "/IEDname", then "/LDinst", then "/"
        /// and the LN's prefix, class and inst, then "." and the DOI name. Element types other than
        /// these four give an empty string.
        /// </summary>
        private string GetPath(tUnNaming element)
        {
            string pathStr = "";

            if (element == null) return "";

            // The LN part of a DOI path comes from currentLN and the LD part from currentLD, not
            // from the element's parents. Paths are therefore correct only while the walk is
            // inside that LN and LD.
            if (element is tDOI)
            {
                pathStr = GetPath(currentLN) + "." + ((tDOI)element).name;
            }
            else if (element is tAnyLN)
            {
                pathStr = GetPath(currentLD) + "/" + ((tAnyLN)element).GetPrefixlnClassInst();
            }
            else if (element is tLDevice)
            {
                pathStr = GetPath(tIED) + "/" + ((tLDevice)element).inst;
            }
            else if (element is tIED)
            {
                pathStr = "/" + ((tIED)element).name;
            }
            return pathStr;
        }



        #endregion

        #region ExtRef related
        /// <summary>
        /// An ExtRef passes when its publisher and target data attribute resolve and its intAddr is
        /// well formed. When the custom GOOSE intAddr option is on, the intAddr check is skipped.
        /// Any failure logs the ExtRef as XML with Warning severity.
        /// </summary>
        bool PerformExtRefValidation(tExtRef extRef, tAnyLN ln)
        {
            if (extRef == null || ln == null) return true;

            if (CheckPublisher(extRef, ln))
            {
                // CheckPublisher must run first in any case: it fills targetDA and the subscribed
                // control block lists even when intAddr checking is skipped.
                if (ApplicationOptionsManager.Options.DinOpts.CustomGoooseIntAddr)
                {
                    return true;
                }
                if (CheckIntAddr(extRef))
                {
                    return true;
                }              
            }

            AddError(extRef.ToXElement(true).ToString(), ErrorType.Warning);
            return false;
        }

        /// <summary>
        /// Returns true, and records the ExtRef with its LN in LaterBindExtRefs, when the intAddr
        /// is empty, exactly ";", or IsLateBinding reports late binding, and the service type is
        /// specified as GOOSE or SMV.
        /// </summary>
        private bool IsLaterBindings(tExtRef extRef, tAnyLN ln)
        {
            if (String.IsNullOrEmpty(extRef.intAddr) || extRef.intAddr == ";" || extRef.IsLateBinding())
            {
                if (extRef.serviceTypeSpecified)
                {
                    if (extRef.serviceType==tServiceType.GOOSE || extRef.serviceType == tServiceType.SMV)
                    {
                        LaterBindExtRefs.Add(new Tuple<tAnyLN, tExtRef>(ln, extRef));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the source of an ExtRef and its target data attribute into targetDA. GOOSE and
        /// SMV ExtRefs also add their source control block to the subscription lists. ExtRefs
        /// without a service type are resolved inside the validated IED from currentLN.
        /// </summary>
        private bool CheckPublisher(tExtRef extRef, tAnyLN ln)
        {
            tIED iedSourceExtRef = null;
            // Cleared first so a value left by the previous ExtRef cannot reach CheckIntAddr when
            // this one returns early.
            targetDA = null;
            bool AreIntraBayExtRefs = false;
            if (extRef == null || ln == null) return true;
            
            if (extRef.serviceTypeSpecified)
            {
                if (extRef.serviceType == tServiceType.GOOSE || extRef.serviceType == tServiceType.SMV)
                {
                    // Late-binding ExtRefs pass without a source lookup, so targetDA stays null
                    // for them.
                    if (extRef.IsLateBinding()) return true;
                    if (extRef.InvalidExtRef()) return false;

                    // IID and ICD files accept GOOSE and SMV ExtRefs without resolving the
                    // publisher, again leaving targetDA null.
                    if (isIID_ICD) return true;

                    // The source FCDA must exist in the SCL before the publishing IED and control
                    // block are looked up.
                    if (extRef.GetSourceFCDA(targetIED.RelatedSCL) == null)
                        return false;

                    //Get externalIED
                    iedSourceExtRef = targetIED.RelatedSCL.IED.SingleOrDefault(ied => ied.name == extRef.iedName);

                    if (iedSourceExtRef != null)
                    {
                        if (extRef.serviceType == tServiceType.GOOSE)
                        {
                            // The control block is read from the source LD's LN0 by srcCBName. A
                            // found block is added only once, so many ExtRefs on one GCB count as
                            // one subscription.
                            tGSEControl gseControl = iedSourceExtRef.GetLDevice(extRef.srcLDInst).LN0.GetGSEControl(extRef.srcCBName);
                            if (gseControl == null) return false;
                            gseControlList.AddUnique(gseControl);
                        }
                        else
                        {
                            tSampledValueControl smvControl = iedSourceExtRef.GetLDevice(extRef.srcLDInst).LN0.GetSVControl(extRef.srcCBName);
                            if (smvControl == null) return false;
                            smvControlList.AddUnique(smvControl);
                        }
                    }
                }
            }
            else
            {
                // An ExtRef without a service type is taken as internal to the validated IED. A
                // specified type other than GOOSE or SMV leaves the source IED null and fails
                // below.
                iedSourceExtRef = this.tIED;
                AreIntraBayExtRefs = true;
            }

            // Also catches a GOOSE or SMV ExtRef whose iedName matches no IED in the SCL.
            if (iedSourceExtRef == null) return false;

            if(AreIntraBayExtRefs)
            {
                // Internal ExtRefs resolve their data attribute relative to the LN being checked;
                // external ones relative to the source IED.
                targetDA = extRef.GetDAFromExtref(currentLN, targetIED.RelatedSCL.DataTypeTemplates);
            }
            else
            {
                targetDA = extRef.GetDAFromExtref(iedSourceExtRef, targetIED.RelatedSCL.DataTypeTemplates);
            }

            if (targetDA == null) return false;
 

            return true;
        }

        /// <summary>
        /// Checks the intAddr syntax "unit,options;unit,options". It allows at most three segments,
        /// known options, paired on/off options, numeric "m:" masks, data units that exist in
        /// iedResources and, where a target was resolved, type matches. For q ExtRefs it then
        /// requires a valid non-q partner using the same resources.
        /// </summary>
        private bool CheckIntAddr(tExtRef extRef)
        {
            if (!String.IsNullOrEmpty(extRef.intAddr))
            {
                string[] intaddrRefAux = extRef.intAddr.Split(';');
                // More than three segments fail; "A;B;C" passes this count while "A;B;C;D" does
                // not.
                if (intaddrRefAux == null || intaddrRefAux.Length == 0 || intaddrRefAux.Length > 3)  return false;
                bool? targetIsBoolean = null;


                // targetIsBoolean stays null when no target attribute was resolved. It is true for
                // bType Dbpos or Tcmd and false for any other resolved type.
                if (targetDA != null)
                {
                    targetIsBoolean = false;
                    if (targetDA.bType == "Dbpos" || targetDA.bType == "Tcmd")
                    {
                        targetIsBoolean = true;
                    }
                }

                foreach (string intaddr in intaddrRefAux)
                {
                    bool expectedOpts = false;
                    string[] intaddrData = intaddr.Split(',');
                    /////Format DataUnit,options///// 

                    if(intaddrData.Length > 2) return false;

                    // A segment needs at most one comma. A segment with no options is rejected
                    // when the target is Dbpos or Tcmd, which require options.
                    if (intaddrData.Length == 1)
                    {
                        if (targetIsBoolean == true) return false;
                    }

                    if (intaddrData.Length > 1)
                    {
                        // Accepted options are "n", "on", "On", "off", "Off" or anything
                        // containing "m:"; any other option fails the ExtRef.
                        if (intaddrData[1].Contains("m:") || intaddrData[1]=="n" || intaddrData[1] == "off" || intaddrData[1] == "Off" ||  intaddrData[1] == "on" || intaddrData[1] == "On")
                        {
                            expectedOpts = true;
                        }
                        else return false;
           
                        // on and off are accepted only for a Dbpos or Tcmd target, or an
                        // unresolved one. Each needs its counterpart somewhere in the intAddr. For
                        // example, "X,off;Y,on" passes, while "X,off" alone fails.
                        if (intaddrData[1] == "off" || intaddrData[1] == "Off")
                        {
                            if (targetIsBoolean == false) return false;
                            if(!extRef.intAddr.Contains("on") && !extRef.intAddr.Contains("On")) return false;
                            
                        }
                        if (intaddrData[1] == "on" || intaddrData[1] == "On")
                        {
                            if (targetIsBoolean == false) return false;
                            if(!extRef.intAddr.Contains("off") && !extRef.intAddr.Contains("Off")) return false;
                        }
                        
                        /////"m:x-y"/////
                        if (intaddrData[1].Contains("m:"))
                        {
                            // The mask must split at ':' into exactly two parts with an integer
                            // after the colon. For example, "m:5" passes and "m:a" fails.
                            string[] kk = intaddrData[1].Split(':');
                            if(kk.Length != 2) return false;
                            int nIntaddrData1Mask;
                            if(!Int32.TryParse(kk[1], out nIntaddrData1Mask)) return false;
                        }
                    }

                    if (!String.IsNullOrEmpty(intaddrData[0]))///No puede ser null ya que en el anterior if nos aseguramos que la longitud es mayor que 0
                    {
                        // The unit's type is compared with the target's bType only for non-q,
                        // non-late-binding ExtRefs outside IID and ICD files, where targetDA has
                        // been resolved.
                        if (!extRef.IsQ() && !this.isIID_ICD && !extRef.IsLateBinding())
                        {
                            if (!Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators.CheckTypeMatch(targetDA.bType, intaddrData[0])) return false;
                        }

                        // The data unit must be the IntId of a resource of this IED.
                        if (!iedResources.Any(res => res.IntId == intaddrData[0])) return false;

                    }

                    else /////No DU intaddr format checking "";0m:0-0 -> is not valid
                    {
                        // An empty unit is allowed only without options. Thus ";" passes as two
                        // empty segments, while ",on" fails.
                        if (expectedOpts) return false;

                    }
                }

            }

            /////ExtRef q attribute same intAddr checking/////
            if (extRef.IsQ())
            {
                // The q check applies even when intAddr is empty, using the resource ids
                // GetResourceIntIds extracts from this ExtRef.
                IEnumerable<string> ResourcesQ = extRef.GetResourceIntIds();//////////////////////////List.count = 1 //Dbpos & Tcmd////////

                // A non-q ExtRef in the current LN must compare equal to this one, list the same
                // number of resources, and contain every one of them in its intAddr; otherwise the
                // q ExtRef fails.
                if (!currentLN.Inputs.ExtRef.Any(extr => !extr.IsQ() && extRef.CompareExtRef(extr,true,true) && extr.GetResourceIntIds().Count() == ResourcesQ.Count() && ResourcesQ.All(res => extr.intAddr.Contains(res)))) return false;

                // If a matching non-q partner has already been marked invalid, the q ExtRef fails
                // too. The IsQ ordering in PerformInputsValidation guarantees the partner was
                // checked first.
                if (InvalidExtRefList.Any(extr => !extr.IsQ() && extRef.CompareExtRef(extr, true,true) && extr.GetResourceIntIds().Count() == ResourcesQ.Count() && ResourcesQ.All(res => extr.intAddr.Contains(res)))) return false;
            }



            return true;
        }

        /// <summary>
        /// Adds a header for the LN's ExtRef messages and, in edit mode, removes this LN's invalid
        /// ExtRefs after listing them. Late-binding ExtRefs are left in place;
        /// RemoveLaterBindExtRefs handles those.
        /// </summary>
        private void ProcessInvalidExtrefs(tAnyLN ln, int numMsg, int errorFlags)
        {
            ErrorType invalidExtRefType = ErrorType.LaterBinding;
            // The header is a warning if any ExtRef was invalid. It keeps the LaterBinding type
            // only when late binding was the sole cause.
            if ((errorFlags & INVALIDEXTREF) == INVALIDEXTREF)
            {
                invalidExtRefType = ErrorType.Warning;
            }
            else invalidExtRefType = ErrorType.LaterBinding;

            Tuple<string, ErrorType> msgHeader = new Tuple<string, ErrorType>(GetPath(ln) + " " + ValidationErrorMsgs.VALERROR_INVALIDEXREF, invalidExtRefType);
            // The numMsg argument here is the message count captured before this LN's inputs
            // were checked, not the flag set. Inserting at that index places the header ahead of
            // this LN's ExtRef messages. For example, with 5 messages before the LN and 2 ExtRef
            // messages added, the header lands at index 5 and the ExtRef messages move to 6 and 7.
            validationErrorMessages.Insert(numMsg, msgHeader);

            /////REMOVAL OF THE INVALID EXTREFS/////
            if (InvalidExtRefList.Count > 0 && FlagEditMode)
            {
                // The removal notice and the re-listed ExtRefs are appended at the end of the
                // message list, after the header and this LN's earlier messages.
                validationErrorMessages.Add(new Tuple<string, ErrorType>(GetPath(ln) + " " + UITextLookupConverter.Traduccion("RemoveInvalidExtRef"), ErrorType.Warning));
                foreach (tExtRef extRef in InvalidExtRefList)
                {
                    AddError(extRef.ToXElement(true).ToString(), ErrorType.Warning);
                    RemoveExtRefAndReleaseResource(ln, extRef, targetIED.RelatedSCL); //removes extref node from parent LN
                }
            }
        }
        #endregion
        #region Messages
        /// <summary>
        /// Saves the last validation messages with the specified error type
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <param name="errorType"></param>
        private void AddError(string errorMsg, ErrorType errorType)
        {
            // Messages keep call order, which lets PerformInputsValidation record a start index
            // and have ProcessInvalidExtrefs insert its header there.
            validationErrorMessages.Add(new Tuple<string, ErrorType>(errorMsg, errorType));
        }

        #endregion
    }
}
