/*
 * Loads the IEC 61850 namespace definitions (7-2, 7-3 and 7-4 NSD files and the 8-1 service NSD
 * file) and their documentation files into one process-wide instance, then trims and adjusts those
 * trees to fit one IED's declared capabilities. LoadNSD must run first: it picks the edition,
 * reads the documentation files, then parses the four definition files, and sets nsdLoaded only if
 * all four parse. ApplyIEC61850Config then edits the loaded trees in place: limit-based presence
 * conditions first, then per-CDC configuration, then special DA, DO and LN overrides. The static
 * properties and GetNSDocText read from the same trees, so they see every edit until LoadNSD
 * replaces the roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Compression;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECDynamicModel
{
    /// <summary>
    /// Every public member is static and reaches the single shared instance through GetInstance, so
    /// all callers read and edit the same parsed trees.
    /// </summary>
    public class NSDInfo
    {
        /// <summary>
        /// The numeric order matters: TYPE_7_2 to TYPE_8_1 (0 to 3) index the columns of the path
        /// tables in GetNSDFilePath and GetNSDocFilePath.
        /// </summary>
        public enum NSDFileExtensions { TYPE_7_2, TYPE_7_3, TYPE_7_4, TYPE_8_1 };
        /// <summary>
        /// ED_2 (0) and ED_2_1 (1) index the rows of the same path tables and also pick the
        /// serializer type in NSFromNSDFile.
        /// </summary>
        public enum NSDVersions { ED_2, ED_2_1 };

        /// <summary>
        /// Created on the first GetInstance call; the doc-text helpers read this field directly.
        /// </summary>
        private static NSDInfo nsdInfo;
        /// <summary>
        /// Set to true only after all four definition files parse; no shown code sets it back to
        /// false, so a later failed LoadNSD leaves it true from an earlier success.
        /// </summary>
        private static bool nsdLoaded;

        /// <summary>
        /// Must hold the target edition before NSFromNSDFile runs, because it decides whether the
        /// file is deserialized as NS_A2 or NS; LoadNSD assigns it first for that reason.
        /// </summary>
        NSDVersions version;

        /// <summary>
        /// Definition trees for 7-2, 7-3 and 7-4, plus the 8-1 service tree; ApplyIEC61850Config
        /// removes and rewrites elements inside them.
        /// </summary>
        NSBase ns2RootNode;
        NSBase ns3RootNode;
        NSBase ns4RootNode;
        ServiceNS sns8RootNode;

        /// <summary>
        /// Documentation trees used only for text lookup; no 7-2 documentation is loaded, and a
        /// null root here only makes lookups return an empty string.
        /// </summary>
        NSDoc ns3DocRootNode;
        NSDoc ns4DocRootNode;
        NSDoc ns8DocRootNode;

        /// <summary>
        /// Starts on ED_2_1 with no trees loaded, so any property that dereferences a root fails
        /// until LoadNSD succeeds.
        /// </summary>
        private NSDInfo()
        {
            version = NSDVersions.ED_2_1;                              

            ns2RootNode = null;
            ns3RootNode = null;
            ns4RootNode = null;
            sns8RootNode = null;

            ns3DocRootNode = null;
            ns4DocRootNode = null;
            ns8DocRootNode = null;
        }

        private static NSDInfo GetInstance()
        {
            if (nsdInfo == null)
            {
                nsdInfo = new NSDInfo();
            }

            return nsdInfo;
        }

        /// <summary>
        /// Chooses ED_2 when the IED's SCL reports version 2 and ED_2_1 otherwise.
        /// </summary>
        public static bool LoadNSD(IED ied)
        {
            return LoadNSD(ied.RelatedSCL.IsVersion2() ? NSDVersions.ED_2 : NSDVersions.ED_2_1);
        }

        /// <summary>
        /// Documentation files are read first and their failures are ignored; the definition files
        /// are then read in the order 7-2, 7-3, 7-4, 8-1, and the method returns false at the first
        /// one that fails. Roots after the failing one keep whatever an earlier call loaded. For
        /// example, if 7-3 fails, ns2 is fresh, ns3 is null and ns4 and sns8 are left from a
        /// previous load.
        /// </summary>
        public static bool LoadNSD(NSDVersions version)
        {
            GetInstance().version = version;

            GetInstance().ns3DocRootNode = GetInstance().NSDocFromNSDocFile(GetNSDocFilePath(NSDFileExtensions.TYPE_7_3, version));
            GetInstance().ns4DocRootNode = GetInstance().NSDocFromNSDocFile(GetNSDocFilePath(NSDFileExtensions.TYPE_7_4, version));
            GetInstance().ns8DocRootNode = GetInstance().NSDocFromNSDocFile(GetNSDocFilePath(NSDFileExtensions.TYPE_8_1, version));

            GetInstance().ns2RootNode = GetInstance().NSFromNSDFile(GetNSDFilePath(NSDFileExtensions.TYPE_7_2, version));
            // nsdInfo is non-null here because the GetInstance calls above have already created
            // it.
            if (nsdInfo.ns2RootNode == null)
            {
                return false;
            }

            GetInstance().ns3RootNode = GetInstance().NSFromNSDFile(GetNSDFilePath(NSDFileExtensions.TYPE_7_3, version));
            if (nsdInfo.ns3RootNode == null)
            {
                return false;
            }

            GetInstance().ns4RootNode = GetInstance().NSFromNSDFile(GetNSDFilePath(NSDFileExtensions.TYPE_7_4, version));
            if (nsdInfo.ns4RootNode == null)
            {
                return false;
            }

            GetInstance().sns8RootNode = GetInstance().ServiceNSFromSNSDFile(GetNSDFilePath(NSDFileExtensions.TYPE_8_1, version));
            if (nsdInfo.sns8RootNode == null)
            {
                return false;
            }

            // Reached only when every definition root is non-null, which ApplyIEC61850Config
            // checks before it edits anything.
            nsdLoaded = true;

            return true;
        }

        /// <summary>
        /// The path is the base folder plus the table entry at [row = version, column = fileType].
        /// For example, ED_2_1 with TYPE_7_4 gives row 1, column 2. Both rows name the same 7-2 and
        /// 8-1 files; only the 7-3 and 7-4 columns differ between editions.
        /// </summary>
        private static string GetNSDFilePath(NSDFileExtensions fileType, NSDVersions version)
        {
            string[,] versionStrings = new string[2, 4] 
            { 
                { "Schema\\IEC61850\\NSD\\IEC_61850-7-2_2007A2.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-7-3_2007A2.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-7-4_2007A2.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-8-1_2003.snsd" }, 
                { "Schema\\IEC61850\\NSD\\IEC_61850-7-2_2007A2.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-7-3_2007B.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-7-4_2007B.nsd", "Schema\\IEC61850\\NSD\\IEC_61850-8-1_2003.snsd" }
            };
                
            return Constants.RutaBase + versionStrings[(int)version, (int)fileType];
        }

        /// <summary>
        /// This uses the same [version, fileType] indexing as GetNSDFilePath. The two rows differ
        /// only in the 7-4 documentation file. The 7-2 column is never requested by LoadNSD.
        /// </summary>
        private static string GetNSDocFilePath(NSDFileExtensions fileType, NSDVersions version)
        {
            string[,] versionStrings = new string[2, 4] 
            { 
                { "Schema\\IEC61850\\NSD\\IEC_61850-7-2_2007A2-en.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-7-3_2007A2-en.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-7-4_2007A2-en-short.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-8-1_2003-en.nsdoc" }, 
                { "Schema\\IEC61850\\NSD\\IEC_61850-7-2_2007A2-en.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-7-3_2007A2-en.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-7-4_2007B3-en.nsdoc", "Schema\\IEC61850\\NSD\\IEC_61850-8-1_2003-en.nsdoc" }
            };

            return Constants.RutaBase + versionStrings[(int)version, (int)fileType];
            }

        /// <summary>
        /// Returns false without touching the trees if nothing is loaded, the IED or its
        /// configuration is null, no feature group has Id "61850Limits", or the limits step rejects
        /// dynamic modelling. The order is fixed: limits rewrite MF* presence conditions before the
        /// special-DA step tests PresCond, and special DOs are applied before special LNs copy
        /// inherited data objects.
        /// </summary>
        public static bool ApplyIEC61850Config(IED ied)
        {
            // Special-node failures only clear this flag; each loop continues, so every configured
            // entry is still attempted.
            bool ret = true;

            if (!nsdLoaded)
            {
                return false;
            }

            if (ied == null || ied.IEC61850Config == null)
            {
                return false;
            }

            Group iec61850Limits = ied.Features.Groups.SingleOrDefault(c => c.Id == "61850Limits");
            DynamicModellingInfo dynModellingInfo = ied.IEC61850Config.DynamicModellingInfo;
            CDCS iec61850ConfigCDCs = ied.IEC61850Config.CDCS;

            if (iec61850Limits == null)
            {
                return false;
            }
            if (!GetInstance().ApplyIec61850LimitsInfo(iec61850Limits))
            {
                return false;
            }

            List<string> supportedTrgOps = new List<string>();
            // The trigger options come from the group whose Name is "61850Limits" and its
            // attribute named supportedTrgOpsInDAs; Single requires exactly one of each. The value
            // is split on commas without trimming, so "dchg,qchg" yields both options, while
            // "dchg, qchg" yields " qchg", which later checks do not match.
            if (ied.Features.Groups.Where(grp => grp.Name == "61850Limits").Single().Attributes.Where(att => att.Name == "supportedTrgOpsInDAs").Single().Value.ToString() != null)
            {
                supportedTrgOps.AddRange(ied.Features.Groups.Where(grp => grp.Name == "61850Limits").Single().Attributes.Where(att => att.Name == "supportedTrgOpsInDAs").Single().Value.ToString().Split(','));
            }

            if (iec61850ConfigCDCs != null)
            {
                // This runs after the limits step, so must-exist names can promote elements that
                // the limits step has kept.
                GetInstance().ApplyIec61850ConfigCDCsInfo(iec61850ConfigCDCs, supportedTrgOps);
            }

            if (dynModellingInfo != null)
            {
                if (dynModellingInfo.specialDAs != null)
                {
                    foreach (SpecialDA daNode in dynModellingInfo.specialDAs.SpecialDA)
                    {
                        if (!GetInstance().ApplySpecialDaNode(daNode))
                        {
                            ret = false;
                        }
                    }
                }

                if (dynModellingInfo.specialDOs != null)
                {
                    foreach (SpecialDO doNode in dynModellingInfo.specialDOs.SpecialDO)
                    {
                        if (!GetInstance().ApplySpecialDoNode(doNode))
                        {
                            ret = false;
                        }
                    }
                }

                if (dynModellingInfo.specialLNs != null)
                {
                    foreach (SpecialLN lnNode in dynModellingInfo.specialLNs.SpecialLN)
                    {
                        if (!GetInstance().ApplySpecialLnNode(lnNode))
                        {
                            ret = false;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Routes by prefix and accepts both forms, for example "IEC61850_7_3." or "IEC
        /// 61850-7-3:". Any other prefix, or a null or empty ID, gives an empty string.
        /// </summary>
        public static string GetNSDocText(string textID)
        {
            if (string.IsNullOrEmpty(textID))
            {
                return string.Empty;
            }

            if (textID.StartsWith("IEC61850_7_3.") || textID.StartsWith("IEC 61850-7-3:"))
            {
                return GetNS3DocText(textID);
            }

            if (textID.StartsWith("IEC61850_7_4.") || textID.StartsWith("IEC 61850-7-4:"))
            {
                return GetNS4DocText(textID);
            }

            if (textID.StartsWith("IEC61850_8_1.") || textID.StartsWith("IEC 61850-8-1:"))
            {
                return GetNS8DocText(textID);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gives "Id:Version" of the 8-1 service tree, or an empty string when that tree has not
        /// been loaded.
        /// </summary>
        public static string GetProtNsValue
        {
            get
            {
                string nsValue = "";
                if (GetInstance().sns8RootNode != null)
                {
                    nsValue = GetInstance().sns8RootNode.Id + ":" + GetInstance().sns8RootNode.Version;
                }
                return nsValue;
            }
        }

        /// <summary>
        /// This and the next three properties dereference their roots with no null check, so they
        /// must only be read after a successful LoadNSD.
        /// </summary>
        public static List<LNClass> LNClasses
        {
            get
            {
                return GetInstance().ns4RootNode.GetLNClasses();
            }
        }

        public static List<AbstractLNClass> AbstractLNClasses
        {
            get
            {
                return GetInstance().ns4RootNode.GetAbstractLNClasses();
            }
        }

        public static List<CDC> CDCs
        {
            get
            {
                return GetInstance().ns3RootNode.GetCDCs();
            }
        }

        public static List<ServiceCDC> ServiceCDCs
        {
            get
            {
                return GetInstance().sns8RootNode.ServiceCDC;
            }
        }

        /// <summary>
        /// Returns a new list each time, with the 7-3 constructed attributes first and the 8-1
        /// service ones after. Adding to or removing from the returned list leaves the trees
        /// unchanged.
        /// </summary>
        public static List<ConstructedAttribute> ConstructedAttribute
        {
            get
            {
                List<ConstructedAttribute> constAttribs = new List<ConstructedAttribute>();
                constAttribs.AddRange(GetInstance().ns3RootNode.GetConstructedAttributes());
                constAttribs.AddRange(GetInstance().sns8RootNode.ServiceConstructedAttribute);

                return constAttribs;
            }
        }

        /// <summary>
        /// Collects enumerations from 7-2, 7-3 and 7-4, in that order; the 8-1 service tree
        /// contributes none.
        /// </summary>
        public static List<Enumeration> Enumeration
        {
            get
            {
                List<Enumeration> enums = new List<Enumeration>();
                enums.AddRange(GetInstance().ns2RootNode.GetEnumerations());
                enums.AddRange(GetInstance().ns3RootNode.GetEnumerations());
                enums.AddRange(GetInstance().ns4RootNode.GetEnumerations());

                return enums;
            }
        }

        /// <summary>
        /// Writes the 7-3 and 7-4 trees as they are now, including any edits made by
        /// ApplyIEC61850Config. Any exception is caught and dropped, so the caller gets no sign
        /// that a write failed.
        /// </summary>
        public static void SaveNSDs(string path_7_3, string path_7_4)
        {
            XmlSerializer xs = new XmlSerializer(typeof(NS));

            try
            {
                FileStream fs = File.Create(path_7_3);
                xs.Serialize(fs, GetInstance().ns3RootNode);
                fs.Close();

                fs = File.Create(path_7_4);
                xs.Serialize(fs, GetInstance().ns4RootNode);
                fs.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Version, Revision and Release are joined with no separator between them. For example, Id
        /// "X", Version "V", Revision "R" and Release "L" give "X:VRL".
        /// </summary>
        public static string Version7_4()
        {
            NSBase ns4RootNode = GetInstance().ns4RootNode;
            return ns4RootNode.Id + ":" + ns4RootNode.Version + ns4RootNode.Revision + ns4RootNode.Release;
        }

        #region Metodos

        /// <summary>
        /// Any failure, including the FileNotFoundException thrown just below, is caught and turned
        /// into null; LoadNSD treats null as a failed load. The reader comes from Compressor, so
        /// either a plain or a compressed file is accepted.
        /// </summary>
        private NSBase NSFromNSDFile(string nsdPath)
        {
            try
            {
                if (!File.Exists(nsdPath))
                {
                    throw new FileNotFoundException(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"), nsdPath);
                }

                XElement rootNode;
                XmlSerializer xs = null;
                if (version == NSDVersions.ED_2)
                {
                    xs = new XmlSerializer(typeof(NS_A2));
                }
                else
                {
                    xs = new XmlSerializer(typeof(NS));
                }
                using (TextReader TxtReader = Compressor.GetStreamReaderFromNormalOrCompressedFile(nsdPath, false))
                {
                    // The root is copied into a standalone XElement, so deserialization reads from
                    // memory after the file reader is disposed.
                    rootNode = new XElement(XDocument.Load(TxtReader).Root);
                    TxtReader.Close();
                }

                // Both serializer types are cast to NSBase, so callers work with either edition
                // through one type.
                return (NSBase)xs.Deserialize(rootNode.CreateReader());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This follows the same load pattern as NSFromNSDFile, with a single NSDoc type for both
        /// editions; a null result only makes text lookups empty.
        /// </summary>
        private NSDoc NSDocFromNSDocFile(string nsdocPath)
        {
            try
            {
                if (!File.Exists(nsdocPath))
                {
                    throw new FileNotFoundException(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"), nsdocPath);
                }

                XElement rootNode;
                XmlSerializer xs = new XmlSerializer(typeof(NSDoc));
                using (TextReader TxtReader = Compressor.GetStreamReaderFromNormalOrCompressedFile(nsdocPath, false))
                {
                    rootNode = new XElement(XDocument.Load(TxtReader).Root);
                    TxtReader.Close();
                }

                return (NSDoc)xs.Deserialize(rootNode.CreateReader());
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This uses the same pattern again for the 8-1 service file; a null result here makes
        /// LoadNSD return false.
        /// </summary>
        private ServiceNS ServiceNSFromSNSDFile(string snsdPath)
        {
            try
            {
                if (!File.Exists(snsdPath))
                {
                    throw new FileNotFoundException(UITextLookupConverter.Traduccion("ErrorMsgFileNotFound"), snsdPath);
                }

                XElement rootNode;
                XmlSerializer xs = new XmlSerializer(typeof(ServiceNS));
                using (TextReader TxtReader = Compressor.GetStreamReaderFromNormalOrCompressedFile(snsdPath, false))
                {
                    rootNode = new XElement(XDocument.Load(TxtReader).Root);
                    TxtReader.Close();
                }

                return (ServiceNS)xs.Deserialize(rootNode.CreateReader());
            }
            catch (Exception)
            {
                return null;
            }
        }

        
        /// <summary>
        /// Reads the capability flags by attribute Id and compares values as exact strings, so only
        /// "true" enables a feature and only "false" stops dynamic modelling. After that, each
        /// element with an MFsubst, MFenhanced or MFsbo condition becomes mandatory ("M") if its
        /// feature is supported and is removed if it is not. This is done for 7-4 data objects,
        /// constructed sub-attributes, 7-3 CDC sub data objects and data attributes, and 8-1
        /// service data attributes.
        /// </summary>
        private bool ApplyIec61850LimitsInfo(Group iec61850Limits)
        {
            bool ret = true;
            bool subsSupport = false;
            bool enhancedSupport = false;
            bool sboSupport = false;

            if (iec61850Limits == null)
            {
                return false;
            }

            foreach (Attrib att in iec61850Limits.Attributes)
            {
                switch (att.Id)
                {
                    case "dynamicModel":
                        // Returns before any tree edit, so a "false" here leaves all definitions
                        // untouched.
                        if ((string)att.Value == "false")
                            return false;
                        break;
                    case "substSupport":
                        if ((string)att.Value == "true")
                            subsSupport = true;
                        break;
                    case "enhancedSupport":
                        if ((string)att.Value == "true")
                            enhancedSupport = true;
                        break;
                    case "sboSupport":
                        if ((string)att.Value == "true")
                            sboSupport = true;
                        break;
                    default:
                        break;
                }
            }

            // Abstract and concrete LN classes are checked together, so inherited data objects are
            // resolved in the abstract classes before any copying.
            List<AbstractLNClass> abstractLNClasses;
            List<object> doToRemove;
            abstractLNClasses = new List<AbstractLNClass>();
            abstractLNClasses.AddRange(GetInstance().ns4RootNode.GetAbstractLNClasses());
            abstractLNClasses.AddRange(GetInstance().ns4RootNode.GetLNClasses());

            foreach (AbstractLNClass abstractLNClass in abstractLNClasses)
            {
                doToRemove = new List<object>();

                foreach (DataObject dataObject in abstractLNClass.DataObject)
                {
                    if (CheckIEC61850LimitsPrescond(dataObject.PresCond, dataObject, doToRemove, subsSupport, enhancedSupport, sboSupport))
                    {
                        dataObject.PresCond = "M";
                    }
                }

                // Elements are collected during the scan and removed afterwards, because removing
                // from a List inside its own foreach throws.
                foreach (DataObject dobject in doToRemove)
                {
                    abstractLNClass.DataObject.Remove(dobject);
                }
            }

            foreach (ConstructedAttribute constructedAttribute in ConstructedAttribute)
            {
                List<object> subdataobjToRemove = new List<object>();
                foreach (SubDataAttribute subDataAttribute in constructedAttribute.SubDataAttribute)
                {
                    if (CheckIEC61850LimitsPrescond(subDataAttribute.PresCond, subDataAttribute, subdataobjToRemove, subsSupport, enhancedSupport, sboSupport))
                    {
                        subDataAttribute.PresCond = "M";
                    }
                }

                foreach (SubDataAttribute sdobject in subdataobjToRemove)
                {
                    constructedAttribute.SubDataAttribute.Remove(sdobject);
                }
            }

            foreach (CDC cdc in GetInstance().ns3RootNode.GetCDCs())
            {
                List<object> sdoToRemove = new List<object>();
                foreach (SubDataObject subDataObject in cdc.SubDataObject)
                {
                    if (CheckIEC61850LimitsPrescond(subDataObject.PresCond, subDataObject, sdoToRemove, subsSupport, enhancedSupport, sboSupport))
                    {
                        subDataObject.PresCond = "M";
                    }
                }

                foreach (SubDataObject sdObject in sdoToRemove)
                {
                    cdc.SubDataObject.Remove(sdObject);
                }

                // The same list is cleared and reused, so sub data objects already removed are not
                // removed a second time from DataAttribute.
                sdoToRemove.Clear();
                foreach (DataAttribute dataAttribute in cdc.DataAttribute)
                {
                    if (CheckIEC61850LimitsPrescond(dataAttribute.PresCond, dataAttribute, sdoToRemove, subsSupport, enhancedSupport, sboSupport))
                    {
                        dataAttribute.PresCond = "M";
                    }
                }

                foreach (DataAttribute sdObject in sdoToRemove)
                {
                    cdc.DataAttribute.Remove(sdObject);
                }
            }

            foreach (ServiceCDC cdc in GetInstance().sns8RootNode.ServiceCDC)
            {
                List<object> serviceAttributeToRemove = new List<object>();
                foreach (ServiceDataAttribute subDataObject in cdc.ServiceDataAttribute)
                {
                    if (CheckIEC61850LimitsPrescond(subDataObject.PresCond, subDataObject, serviceAttributeToRemove, subsSupport, enhancedSupport, sboSupport))
                    {
                        subDataObject.PresCond = "M";
                    }
                }

                foreach (ServiceDataAttribute serviceAttribute in serviceAttributeToRemove)
                {
                    cdc.ServiceDataAttribute.Remove(serviceAttribute);
                }
            }
            // ret is never changed after the dynamicModel check, so reaching this point always
            // returns true.
            return ret;
        }

        /// <summary>
        /// Returns true only for an MF* condition whose feature flag is set, and the caller then
        /// marks the element "M". When the flag is off, the element is added to toRemove and false
        /// is returned. For example, "MFsbo" with sboSupport false is queued for removal. Any other
        /// value, including null, falls to default and changes nothing.
        /// </summary>
        private bool CheckIEC61850LimitsPrescond(string prescond, object toCheck, List<object> toRemove, bool subsSupport, bool enhancedSupport, bool sboSupport)
        {
            switch (prescond)
            {
                case "MFsubst":
                    if (subsSupport)
                        return true;
                    else
                        toRemove.Add(toCheck);
                    break;

                case "MFenhanced":
                    if (enhancedSupport)
                        return true;
                    else
                        toRemove.Add(toCheck);
                    break;

                case "MFsbo":
                    if (sboSupport)
                        return true;
                    else
                        toRemove.Add(toCheck);
                    break;

                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// For each 7-3 CDC, finds the user CDC whose id equals the CDC Name (SingleOrDefault
        /// throws if two match). Not-supported names from IntersectAll over the DA and BDA entries
        /// are recorded and the matching attributes and sub data objects are removed. Unsupported
        /// trigger options are cleared. Unconditional must-exist names become "M". The 8-1 service
        /// CDCs then get the same treatment, without variants or trigger options.
        /// </summary>
        private bool ApplyIec61850ConfigCDCsInfo(CDCS iec61850ConfigCDCs, List<string> supportedTrgOps)
        {
            bool ret = true;

            foreach (CDC cdcInNSD in ns3RootNode.GetCDCs())
            {
                UserCDC cdc = iec61850ConfigCDCs.CDC.SingleOrDefault(c => c.id == cdcInNSD.Name);

                if (cdc != null)
                {
                    // When the user CDC names any variant, the NSD CDC's own Variant is recorded
                    // on the user CDC, without duplicates.
                    if (!string.IsNullOrEmpty(cdc.variant))
                    {
                        if(cdc.Variants == null)
                        {
                            cdc.Variants = new List<string>();
                        }
                        if (!cdc.Variants.Contains(cdcInNSD.Variant))
                        {
                            cdc.Variants.Add(cdcInNSD.Variant);
                        }
                    }

                    List<string> notSupportedAttribs = new List<string>();
                    if (cdc.NotSupportedDAs.AnyAndNotNull())
                    {
                        notSupportedAttribs.AddRange(cdc.NotSupportedDAs.Select(d => d.Values).IntersectAll());
                    }

                    if (cdc.NotSupportedBDAs.AnyAndNotNull())
                    {
                        notSupportedAttribs.AddRange(cdc.NotSupportedBDAs.Select(d => d.Values).IntersectAll());
                    }

                    // The names are recorded on the definition as well as used for removal, so
                    // consumers of NotSupported see them even after the elements are gone.
                    cdcInNSD.NotSupported.AddRange(notSupportedAttribs);
                    List<DataAttribute> dAtoRemove = new List<DataAttribute>();
                    foreach (DataAttribute dataAttribute in cdcInNSD.DataAttribute)
                    {
                        if (notSupportedAttribs.Contains(dataAttribute.Name))
                            dAtoRemove.Add(dataAttribute);
                    }
                    
                    // A flag is cleared by setting its backing field to null, but only when it was
                    // "true" and the option is missing from supportedTrgOps. This loop runs before
                    // the removals below, so it also touches attributes about to be removed.
                    foreach(DataAttribute dataAttribute in cdcInNSD.DataAttribute)
                    {
                        if (dataAttribute.Dupd == "true" && (supportedTrgOps.Contains("dupd") == false))
                            dataAttribute._dupd = null;
                        if (dataAttribute.Dchg == "true" && (supportedTrgOps.Contains("dchg") == false))
                            dataAttribute._dchg = null;
                        if (dataAttribute.Qchg == "true" && (supportedTrgOps.Contains("qchg") == false))
                            dataAttribute._qchg = null;
                    }

                    foreach (DataAttribute dataAttribute in dAtoRemove)
                    {
                        cdcInNSD.DataAttribute.Remove(dataAttribute);
                    }

                    List<SubDataObject> sdOtoRemove = new List<SubDataObject>();
                    foreach (SubDataObject subDataObject in cdcInNSD.SubDataObject)
                    {
                        if (notSupportedAttribs.Contains(subDataObject.Name))
                            sdOtoRemove.Add(subDataObject);
                    }

                    foreach (SubDataObject subDataObject in sdOtoRemove)
                    {
                        cdcInNSD.SubDataObject.Remove(subDataObject);
                    }

                    List<string> mustExistAttribs = new List<string>();
                    foreach (MustExistDAs mustExistDAs in cdc.MustExistDAs)
                    {
                        // Only entries without a condition count. Whitespace other than tabs is
                        // stripped before splitting, so " stVal, q" becomes "stVal,q" and then the
                        // two names stVal and q.
                        if (string.IsNullOrEmpty(mustExistDAs.condition))
                        {
                            string values = (new string(mustExistDAs.Value.Where(c => !char.IsWhiteSpace(c) || c == '\t').ToArray()));
                            mustExistAttribs.AddRange(values.Split(','));
                        }
                    }

                    foreach (MustExistBDAs mustExistBDAs in cdc.MustExistBDAs)
                    {
                        if (string.IsNullOrEmpty(mustExistBDAs.condition))
                        {
                            string values = (new string(mustExistBDAs.Value.Where(c => !char.IsWhiteSpace(c) || c == '\t').ToArray()));
                            mustExistAttribs.AddRange(values.Split(','));
                        }
                    }

                    cdcInNSD.MustExists.AddRange(mustExistAttribs);

                    foreach (DataAttribute dataAttribute in cdcInNSD.DataAttribute)
                    {
                        if (mustExistAttribs.Contains(dataAttribute.Name))
                        {
                            dataAttribute.PresCond = "M";
                        }
                    }

                    foreach (SubDataObject subDataObject in cdcInNSD.SubDataObject)
                    {
                        if (mustExistAttribs.Contains(subDataObject.Name))
                        {
                            subDataObject.PresCond = "M";
                        }
                    }
                }
            }

            // Service CDCs are matched on their cdc property instead of a name.
            foreach (ServiceCDC cdcInNSD in sns8RootNode.ServiceCDC)
            {
                UserCDC cdc = iec61850ConfigCDCs.CDC.SingleOrDefault(c => c.id == cdcInNSD.cdc);

                if (cdc != null)
                {
                    List<string> notSupportedAttribs = new List<string>();
                    if (cdc.NotSupportedDAs.AnyAndNotNull())
                    {
                        notSupportedAttribs.AddRange(cdc.NotSupportedDAs.Select(d => d.Values).IntersectAll());
                    }

                    if (cdc.NotSupportedBDAs.AnyAndNotNull())
                    {
                        notSupportedAttribs.AddRange(cdc.NotSupportedBDAs.Select(d => d.Values).IntersectAll());
                    }

                    cdcInNSD.NotSupported.AddRange(notSupportedAttribs);

                    List<ServiceDataAttribute> dAtoRemove = new List<ServiceDataAttribute>();
                    foreach (ServiceDataAttribute serviceDataAttribute in cdcInNSD.ServiceDataAttribute)
                    {
                        if (notSupportedAttribs.Contains(serviceDataAttribute.Name))
                        {
                            dAtoRemove.Add(serviceDataAttribute);
                        }
                    }

                    foreach (ServiceDataAttribute serviceDataAttribute in dAtoRemove)
                    {
                        cdcInNSD.ServiceDataAttribute.Remove(serviceDataAttribute);
                    }

                    List<string> mustExistAttribs = new List<string>();
                    // Unlike the 7-3 pass, the condition is not checked here, so conditional
                    // must-exist entries also force "M" on service attributes.
                    foreach (MustExistDAs mustExistDAs in cdc.MustExistDAs)
                    {
                        string values = (new string(mustExistDAs.Value.Where(c => !char.IsWhiteSpace(c) || c == '\t').ToArray()));
                        mustExistAttribs.AddRange(values.Split(','));
                    }

                    foreach (MustExistBDAs mustExistBDAs in cdc.MustExistBDAs)
                    {
                        string values = (new string(mustExistBDAs.Value.Where(c => !char.IsWhiteSpace(c) || c == '\t').ToArray()));
                        mustExistAttribs.AddRange(values.Split(','));
                    }

                    cdcInNSD.MustExists.AddRange(mustExistAttribs);

                    foreach (ServiceDataAttribute serviceDataAttribute in cdcInNSD.ServiceDataAttribute)
                    {
                        if (mustExistAttribs.Contains(serviceDataAttribute.Name))
                        {
                            serviceDataAttribute.PresCond = "M";
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the first 7-4 LN class whose Name matches. Returns false if there is none.
        /// Unsupported removes the class through GetLNClasses and skips its DOIs. Otherwise each
        /// DOI is applied; a failing DOI sets the result to false while the rest still run.
        /// </summary>
        private bool ApplySpecialLnNode(SpecialLN specLn)
        {
            bool ret = true;

            if (specLn == null)
            {
                return false;
            }
            if (ns4RootNode == null)
            {
                return false;
            }

            LNClass lnClass = null;
            foreach (LNClass cls in ns4RootNode.GetLNClasses())
            {
                if (cls.Name == specLn.LnClass)
                {
                    lnClass = cls;
                    break;
                }
            }
            if (lnClass == null)
            {
                return false;
            }

            if (specLn.Unsupported)
            {
                ns4RootNode.GetLNClasses().Remove(lnClass);
                return true;
            }

            foreach (SpecialDOI doiNode in specLn.SpecialDOI)
            {
                if (!ApplySpecialDoiNode(doiNode, lnClass))
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Looks for the data object in the class itself. If it is missing, the class's Base chain
        /// is flattened: for each ancestor abstract class, its data objects are cloned and appended
        /// to this class. For example, with Base A and A based on B, A's and then B's objects are
        /// appended. Base is then set to null.
        /// </summary>
        private bool ApplySpecialDoiNode(SpecialDOI doiNode, LNClass nsdLnClass)
        {
            bool ret = true;

            if (doiNode == null)
            {
                return false;
            }
            if (nsdLnClass == null)
            {
                return false;
            }

            DataObject dataObject = null;
            foreach (DataObject dobject in nsdLnClass.DataObject)
            {
                if (dobject.Name == doiNode.Name)
                {
                    dataObject = dobject;
                    break;
                }
            }
 
            if (dataObject == null)
            {
                List<AbstractLNClass> abstractLNClasses = new List<AbstractLNClass>();
                abstractLNClasses.AddRange(ns4RootNode.GetAbstractLNClasses());

                AbstractLNClass abstractLNClass = nsdLnClass;

                while (string.IsNullOrEmpty(abstractLNClass.Base) == false)
                {
                    foreach(AbstractLNClass aLnClass in abstractLNClasses)
                    {
                        if(aLnClass.Name == abstractLNClass.Base)
                        {                      
                            abstractLNClass = aLnClass;
                            foreach (DataObject dataObject2 in abstractLNClass.DataObject)
                            {
                                nsdLnClass.DataObject.Add((DataObject)dataObject2.Clone());
                            }

                            break;
                        }
                    }
                }

                // Clearing Base stops a later DOI on the same class from appending the inherited
                // objects a second time, since the while loop no longer runs.
                nsdLnClass.Base = null;

                foreach(DataObject dobject in nsdLnClass.DataObject)
                {
                    if(dobject.Name == doiNode.Name)
                    {
                        dataObject = dobject;
                        break;
                    }
                }

                if (dataObject == null)
                {
                    return false;
                }
            }

            // Unsupported removes the object. Otherwise Mandatory can only raise the condition to
            // "M", while Configurable is always copied, including false.
            if (doiNode.Unsupported)
            {
                nsdLnClass.DataObject.Remove(dataObject);
            }
            else
            {
                if (doiNode.Mandatory)
                {
                    dataObject.PresCond = "M";
                }
                dataObject.Configurable = doiNode.Configurable;
            }

            return ret;
        }

        /// <summary>
        /// Applies to every data object with the matching name in all abstract and concrete 7-4
        /// classes. This runs before the special-LN step, so copies later made from abstract
        /// classes already carry these changes. Always returns true.
        /// </summary>
        private bool ApplySpecialDoNode(SpecialDO doNode)
        {
            bool ret = true;

            List<AbstractLNClass> abstractLNClasses = new List<AbstractLNClass>();
            abstractLNClasses.AddRange(ns4RootNode.GetAbstractLNClasses());
            abstractLNClasses.AddRange(ns4RootNode.GetLNClasses());

            foreach (AbstractLNClass abstractLNClass in abstractLNClasses)
            {
                // Iterating from the end keeps indexes valid after RemoveAt. For example, with
                // matches at 2 and 5, removing 5 first leaves 2 unchanged.
                for (int i = abstractLNClass.DataObject.Count - 1; i >= 0; i--)
                {
                    DataObject dataObject = abstractLNClass.DataObject[i];
                    if (dataObject.Name != doNode.Name)
                    {
                        continue;
                    }

                    if (doNode.Unsupported)
                    {
                        abstractLNClass.DataObject.RemoveAt(i);
                    }
                    else
                    {
                        dataObject.Configurable = doNode.Configurable;
                        dataObject.CymemexCDC = doNode.CymemexCDC;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Updates every same-named element among the constructed sub-attributes, 7-3 CDC data
        /// attributes, 7-3 CDC sub data objects and 8-1 service data attributes. Configurable is
        /// always copied, and a non-empty Value replaces the current one. Always returns true.
        /// </summary>
        private bool ApplySpecialDaNode(SpecialDA daNode)
        {
            bool ret = true;

            List<DataBaseExtended> dataAttributes = new List<DataBaseExtended>();
            foreach (ConstructedAttribute constAtt in ConstructedAttribute)
            {
                dataAttributes.AddRange(constAtt.SubDataAttribute);
            }
            foreach (CDC cdc in ns3RootNode.GetCDCs())
            {
                dataAttributes.AddRange(cdc.DataAttribute);
                dataAttributes.AddRange(cdc.SubDataObject);
            }

            foreach (DataBaseExtended dataAttribute in dataAttributes)
            {
                if (dataAttribute.Name != daNode.Name)
                {
                    continue;
                }
                dataAttribute.Configurable = daNode.Configurable;
                // Optional lowers the condition to "O" only when it does not start with "M", so an
                // "M" or "M"-prefixed condition stays as it is.
                if (daNode.Optional && (dataAttribute.PresCond.StartsWith("M") == false))
                {
                    dataAttribute.PresCond = "O";
                }
                if (string.IsNullOrEmpty(daNode.Value) == false)
                {
                    dataAttribute.Value = daNode.Value;
                }
            }
            foreach (ServiceCDC cdc in GetInstance().sns8RootNode.ServiceCDC)
            {
                foreach (ServiceDataAttribute dataAttribute in cdc.ServiceDataAttribute)               
                {
                    if (dataAttribute.Name != daNode.Name)
                    {
                        continue;
                    }

                    dataAttribute.Configurable = daNode.Configurable;
                    // For service attributes, Optional sets "O" whatever the current condition,
                    // including "M".
                    if (daNode.Optional)
                    {
                        dataAttribute.PresCond = "O";
                    }
                    if (string.IsNullOrEmpty(daNode.Value) == false)
                    {
                        dataAttribute.Value = daNode.Value;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Takes the single Doc with an exact Id match and returns its inner text; an unloaded root
        /// or no match gives an empty string. GetNS4DocText and GetNS8DocText work the same way on
        /// their own roots.
        /// </summary>
        private static string GetNS3DocText(string textID)
        {
            if (nsdInfo.ns3DocRootNode == null)
            {
                return string.Empty;
            }
            Doc doc = nsdInfo.ns3DocRootNode.Doc.SingleOrDefault(c => c.Id == textID);
            if (doc != null)
            {
                return doc.InnerText;
            }

            return string.Empty;
        }

        private static string GetNS4DocText(string textID)
        {
            if (nsdInfo.ns4DocRootNode == null)
            {
                return string.Empty;
            }
            Doc doc = nsdInfo.ns4DocRootNode.Doc.SingleOrDefault(c => c.Id == textID);
            if (doc != null)
            {
                return doc.InnerText;
            }

            return string.Empty;
        }

        private static string GetNS8DocText(string textID)
        {
            if (nsdInfo.ns8DocRootNode == null)
            {
                return string.Empty;
            }
            Doc doc = nsdInfo.ns8DocRootNode.Doc.SingleOrDefault(c => c.Id == textID);
            if (doc != null)
            {
                return doc.InnerText;
            }

            return string.Empty;
        }

        #endregion
    }
}
