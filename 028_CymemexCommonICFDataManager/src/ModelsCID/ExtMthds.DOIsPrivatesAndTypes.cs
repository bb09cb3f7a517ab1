/*
 * Extension helpers over the SCL object model: they read and write instance values in DOI/SDI/DAI
 * trees, resolve names against DataTypeTemplates, keep attributes in Private elements, and remove
 * ExtRef inputs. Names arrive as path strings split on '/' or '.', and most lookups use
 * SingleOrDefault or Single, so a duplicate name throws instead of picking one. The property,
 * internal id and private name accessors all go through GetPrivateAttribValue and
 * SetPrivateAttribValue, which find a tPrivate by its type and then an XmlAttribute in its
 * AnyAttr. Removing an ExtRef can cascade through RemoveExtRefRelatedData to drop a control block
 * and a publisher LN. Several methods catch exceptions, log or report them, and return false, null
 * or 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using System.Xml;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// Writes newValue into the Val entry for setting group sGroup. Returns true when an entry
        /// was created or changed. Returns false when the stored value already matched or an
        /// exception was caught and logged.
        /// </summary>
        public static bool SetValue(this tDAI dai, int sGroup, string newValue)
        {
            try
            {
                // This branch is taken when there are no values yet or the array is shorter than
                // sGroup - 1. For example, one stored value and sGroup 3 gives 1 < 2, so an entry
                // tagged with group 3 is appended without searching the existing ones.
                if ((dai.Val == null) || (dai.Val.Length < sGroup - 1))
                {
                    tVal newval = new tVal() { Value = newValue };
                    // An sGroup of 0 or below means no setting group, so the whole array is
                    // replaced by a single untagged value.
                    if (sGroup < 1)
                    {
                        dai.Val = new tVal[] { newval };
                    }
                    else
                    {
                        // Here sGroup is at least 1. Convert.ToUInt16 throws OverflowException
                        // above 65535, and the catch turns that into a false return.
                        newval.sGroup = Convert.ToUInt16(sGroup);
                        newval.sGroupSpecified = true;
                        dai.Val = dai.Val.AddToArray(newval);
                    }
                }
                else
                {
                    // SingleOrDefault throws if two entries carry the same group, which ends in
                    // the logged false result. A negative sGroup matches nothing here and then
                    // fails in Convert.ToUInt16 below.
                    tVal val = dai.Val.SingleOrDefault(v => v.sGroup == sGroup);
                    if (val == null)
                    {
                        tVal newval = new tVal() { Value = newValue };
                        newval.sGroup = Convert.ToUInt16(sGroup);
                        newval.sGroupSpecified = true;
                        dai.Val = dai.Val.AddToArray(newval);
                    }
                    else
                    {
                        // Returning false for an unchanged value lets callers tell a real change
                        // from a no-op.
                        if (val.Value == newValue)
                        {
                            return false;
                        }
                        
                        val.Value = newValue;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(
                     CentralConsoleAndErrorManager.ErrorType.Error,
                     CentralConsoleAndErrorManager.ErrorDetails.Common,
                     "Error assigning value to tDAI. " + ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Counts the entries in Val, one per setting group. Returns 1 when Val is null, and 0 only
        /// after a logged exception.
        /// </summary>
        public static int GetNumberOfSettingsInSG(this tDAI dai)
        {
            try
            {
                if (dai.Val != null) return dai.Val.Count();
                return 1;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(
                    CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Common,
                    "Error retrieving number of values from DAI. " + ex.Message, null);
                return 0;
            }
        }

        /// <summary>
        /// Rewrites each '/'-separated step that selects an LN by lnClass, with an optional prefix
        /// and inst, into a step that selects by lnType through the IED's LnClassLnTypeDicco map.
        /// Paths with no "lnClass", or with any "LN0[" step, come back unchanged. If any step's key
        /// is missing from the map, the original path is returned as it was.
        /// </summary>
        public static string ReplaceLnClassWithLnTypeInSclPath(this string sclpath, IED currentIED)
        {
            bool absolutePath = sclpath.StartsWith("/");

            if (sclpath.Contains("lnClass") && !sclpath.Contains("LN0["))
            {
                string[] lnsplit = sclpath.Split('/');
                for (int lnIndx = 0; lnIndx < lnsplit.Count(); lnIndx++)
                {
                    if (lnsplit[lnIndx].Contains("lnClass"))
                    {
                        // Stripping "LN[", "]" and " and " turns LN[@prefix='X' and @lnClass='Y'
                        // and @inst='1'] into @prefix='X'@lnClass='Y'@inst='1'. Splitting that on
                        // '@' gives "", "prefix='X'", "lnClass='Y'" and "inst='1'".
                        lnsplit[lnIndx] = lnsplit[lnIndx].Replace("LN[", "");
                        lnsplit[lnIndx] = lnsplit[lnIndx].Replace("]", "");
                        lnsplit[lnIndx] = lnsplit[lnIndx].Replace(" and ", "");

                        string[] attribs = lnsplit[lnIndx].Split('@');

                        // The attribute name, the '=' and the quotes are removed, so "lnClass='Y'"
                        // becomes "Y".
                        string lnClass = attribs.SingleOrDefault(attrib => attrib.Contains("lnClass")).Replace("lnClass", "").Replace("=", "").Replace("'", "").Trim();
                        string prefix = attribs.SingleOrDefault(attrib => attrib.Contains("prefix"));
                        // inst is kept raw, as "inst='1'", so it can be written back as
                        // "@inst='1'" in the new step.
                        string inst = attribs.SingleOrDefault(attrib => attrib.Contains("inst"));

                        string lnType;
                        bool exists = false;
                        if(string.IsNullOrEmpty(prefix))
                        {
                            exists = currentIED.LnClassLnTypeDicco.TryGetValue(lnClass, out lnType);
                        }
                        else
                        {
                            prefix = prefix.Replace("prefix", "").Replace("=", "").Replace("'", "").Trim();
                            // The map key is the prefix and lnClass joined together. For example,
                            // prefix "X" with lnClass "Y" looks up "XY".
                            exists = currentIED.LnClassLnTypeDicco.TryGetValue(prefix.Trim() + lnClass.Trim(), out lnType);
                        }
                        
                        if (exists)
                        {
                            if (string.IsNullOrEmpty(inst))
                            {
                                lnsplit[lnIndx] = "LN[@lnType='" + lnType + "']";
                            }
                            else
                            {
                                // With lnType T1 and inst "inst='1'", the step becomes
                                // LN[@lnType='T1' and @inst='1'].
                                lnsplit[lnIndx] = "LN[@lnType='" + lnType + "' and @" + inst + "]";
                            }
                        }
                        else
                        {
                            // One unresolved step aborts the whole rewrite, so the caller never
                            // gets a path with only some steps converted.
                            return sclpath;
                        }
                    }
                }
                sclpath = string.Empty;
                foreach (string part in lnsplit)
                {
                    // For a relative path, the first part starts the string without a separator.
                    // For an absolute path, every part, including the empty one before the leading
                    // '/', is appended after a '/'.
                    if (string.IsNullOrEmpty(sclpath) && !absolutePath)
                    {
                        sclpath = part;
                    }
                    else
                    {
                        sclpath = sclpath + "/" + part;
                    }
                }
            }
            return sclpath;
        }

        public static string GetLDeviceInstFromSclpath(this string sclpath)
        {
            return GetAttribFromSclpath(sclpath, "LDevice[@inst='") ?? "LD1";
        }

        public static string GetDOINameFromSclpath(this string sclpath)
        {
            return GetAttribFromSclpath(sclpath, "DOI[@name='");
        }

        private static string GetAttribFromSclpath(string sclpath, string attrib)
        {
            string val = null;
            if (sclpath.Contains(attrib))
            {
                string temp = sclpath.Substring(sclpath.IndexOf(attrib) + attrib.Length);
                val = temp.Substring(0, temp.IndexOf("'"));
            }
            return val;
        }

        /// <summary>
        /// Resolves a dotted DA name against a DOType. The first segment, cut before any '(', names
        /// a DA directly in the DOType. Each later segment names a BDA inside the DAType of the
        /// attribute found before it, so "a.b" finds DA a and then BDA b in a's DAType. Returns
        /// null when the first DA is not found.
        /// </summary>
        public static tAbstractDataAttribute GetDA(this tDOType dotype, tDataTypeTemplates dataTypeTemplates, 
            String daName)
        {
            try
            {
                string[] das = daName.Split('.');
                daName = das[0].LeftOf('(');
                tAbstractDataAttribute temp = dotype.Items.OfType<tDA>().FirstOrDefault(da => da.name == daName);
                                
                if (temp != null)
                {
                    for (int ct = 1; ct < das.Count(); ct++)
                    {
                        string daType = temp.type;
                        // Single throws when the DAType or BDA is missing or duplicated. The catch
                        // logs that and returns null.
                        temp = dataTypeTemplates.DAType.Single(daty => daty.id == daType).BDA.Single(bda => bda.name == das[ct]);                        
                    }
                }
                return temp;
            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Common, "Error retrieving tAbstractDataAttribute " + daName + " " + ex.Message, null);
                return null;
            }
        }

        /// <summary>
        /// Only the DOType's own DAs are checked; DAs under SDOs are not considered.
        /// </summary>
        public static bool IsControllable(this tDOType dotype)
        {
            return dotype.Items.OfType<tDA>().Any(da => da.fc == tFCEnum.CO);
        }


        /// <summary>
        /// Collects the DOType's direct DAs plus, recursively, the DAs of each distinct SDO type,
        /// resolved by id in DataTypeTemplates. Union drops repeated entries. Single throws, with
        /// no catch here, when an SDO type id does not occur exactly once.
        /// </summary>
        public static IEnumerable<tDA> ExtractRelatedDAs(this tDOType doType, tDataTypeTemplates dataTypeTemplates)
        {
            IEnumerable<tDA> daList = (from type in doType.Items.OfType<tSDO>().Select(sdo => sdo.type).Distinct()
                                       select dataTypeTemplates.DOType.Single(tdo => tdo.id == type)).SelectMany(tdotype => ExtractRelatedDAs(tdotype, dataTypeTemplates));
            return doType.Items.OfType<tDA>().Union(daList);
        }

        /// <summary>
        /// The check depends on the external SCL's version. Outside 2007B, only a CDC listed in
        /// CDCUnsupportedInAnyVersion2 fails. For 2007B with a release above 0, the check fails for
        /// a CDC in CDCUnsupportedInVersion2 or for any related DA whose type is in
        /// TypesUnsupportedInVersion2. For 2007B without a positive release, it always passes.
        /// </summary>
        public static bool CheckVersion2Compliance(this tDOType doType, tDataTypeTemplates dataTypeTemplates)
        {
            if (!(DataSource.ExternalSCL.IsVersion2()))
            {
                return !CIDOperators.CDCUnsupportedInAnyVersion2.Contains(doType.cdc);
            }
            if (DataSource.ExternalSCL.IsVersion2r2())
            {
                if (!(CIDOperators.CDCUnsupportedInVersion2.Contains(doType.cdc)))
                {
                    return !(doType.ExtractRelatedDAs(dataTypeTemplates).Any(da => CIDOperators.TypesUnsupportedInVersion2.Contains(da.type)));                                                        
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the LN has no DOI array or no DOI of that name; duplicate names throw.
        /// </summary>
        public static tDOI GetDOI(this tAnyLN lnode, string doiName)
        {
            return lnode.DOI?.Where(doi => doi.name == doiName).SingleOrDefault();
        }

        /// <summary>
        /// Looks only at direct children. It is null-safe for a missing SDI array; duplicate names
        /// throw.
        /// </summary>
        public static tSDI GetSDI(this tDOI doi, string sdiName)
        {
            if (doi.SDI != null)
                return doi.SDI.Where(it => it.name == sdiName).SingleOrDefault();
            else
                return null;
        }

        public static tSDI GetSDI(this tSDI sdi, string sdiName)
        {
            if (sdi.SDI != null)
                return sdi.SDI.Where(it => it.name == sdiName).SingleOrDefault();
            else
                return null;
        }

        /// <summary>
        /// An undotted name is looked up among the DOI's direct DAIs. A dotted name such as "a.b.c"
        /// first needs SDI a under the DOI. Each later segment, including the last, is then tried
        /// as a child SDI and followed only when it exists. The last segment is finally looked up
        /// as a DAI in the deepest SDI reached.
        /// </summary>
        public static tDAI GetDAI(this tDOI doi, string daiName)
        {
            string[] dais = daiName.Split('.');
            if (dais.Count() == 1)
            {
                if (doi.DAI != null)
                    return doi.DAI.Where(it => it.name == daiName).SingleOrDefault();
                else
                    return null;
            }
            else
            {
                tSDI sdi = doi.GetSDI(dais[0]);
                // If the first segment is not an SDI, the result is null.
                if (sdi == null) return null;
                // Segments that match no SDI are skipped rather than failing, so "a.x.c" can still
                // find DAI c directly under a.
                for(int j = 1; j < dais.Count(); j++)
                {
                    tSDI auxsdi = sdi.GetSDI(dais[j]);
                    if(auxsdi != null)
                    {
                        sdi = auxsdi;
                    }
                    
                }
                if (sdi.DAI != null)
                    return sdi.DAI.Where(it => it.name == dais.Last()).SingleOrDefault();
                else
                    return null;
            }
        }

        /// <summary>
        /// This is the same walk as the DOI overload, but it starts at the given SDI and tries
        /// every segment, including the first, as a child SDI. For example, "b.c" from SDI a
        /// descends into b if present and then looks for DAI c.
        /// </summary>
        public static tDAI GetDAI(this tSDI sdi, string daiName)
        {
            string[] dais = daiName.Split('.');
                        
            for (int j = 0; j < dais.Count(); j++)
            {
                tSDI auxsdi = sdi.GetSDI(dais[j]);
                if (auxsdi != null)
                {
                    sdi = auxsdi;
                }
            }
                
            if (sdi.DAI != null)
                return sdi.DAI.Where(it => it.name == dais.Last()).SingleOrDefault();
            else
                return null;
        }

        /// <summary>
        /// Each source DOI is copied into the target DOI of the same name. DOIs missing from the
        /// target are skipped, never added. Any exception, including a null source DOI array,
        /// returns false and leaves the copies already made in place.
        /// </summary>
        public static bool CopyDOIs(this tAnyLN sourceLN, tAnyLN targetLN)
        {
            try
            {
                foreach (tDOI doi in sourceLN.DOI)
                {
                    tDOI tardoi = targetLN.GetDOI(doi.name);
                    if (tardoi != null)
                    {
                        doi.CopyDOI(tardoi);
                    }
                }
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the target's Private with a clone of the source's. It then walks the target's
        /// own Items, so the target's structure decides what is copied and items that exist only in
        /// the source are not added.
        /// </summary>
        public static bool CopyDOI(this tDOI sourceDOI, tDOI targetDOI)
        {
            try
            {
                targetDOI.Private = sourceDOI.Private.CloneObject(false);
                if (targetDOI.Items.AnyAndNotNull())
                {
                    for (int i = 0; i < targetDOI.Items.Count(); i++)
                    {
                        if (targetDOI.Items[i] is tDAI)
                        {
                            // Each target DAI is replaced by a clone of the source DAI with the
                            // same name, found through GetDAI. A DAI missing from the source keeps
                            // its target value.
                            tDAI tardai = sourceDOI.GetDAI((targetDOI.Items[i] as tDAI).name);
                            if(tardai != null)
                            {
                                targetDOI.Items[i] = tardai.CloneObject(false);
                            }
                        }
                        else
                        {
                            // Any item that is not a DAI is taken as an SDI, and the copy recurses
                            // into the source SDI of the same name.
                            tSDI tarsdi = targetDOI.Items[i] as tSDI;
                            tSDI sourcesdi = sourceDOI.GetSDI(tarsdi.name);
                            if (sourcesdi != null)
                            {
                                sourcesdi.CopyDOI(tarsdi);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The property, internal id and private name helpers each pair a fixed Private type from
        /// CIDOperators with an attribute name. Properties use the caller's name; the other two use
        /// a fixed attribute name.
        /// </summary>
        public static string GetProperty(this tBaseElement obj, string propertyName)
        {
            return obj.GetPrivateAttribValue(CIDOperators.attribTypeForProperty, propertyName);
        }

        public static void SetProperty(this tBaseElement obj, string propertyName, String value)
        {
            obj.SetPrivateAttribValue(CIDOperators.attribTypeForProperty, propertyName, value);
        }

        public static string GetIntId(this tBaseElement obj)
        {
            return obj.GetPrivateAttribValue(CIDOperators.attribTypeForInternalMapping, CIDOperators.attribIntID);
        }

        public static void SetIntId(this tBaseElement obj, string intIdValue)
        {
            obj.SetPrivateAttribValue(CIDOperators.attribTypeForInternalMapping, CIDOperators.attribIntID, intIdValue);
        }

        /// <summary>
        /// This removes the whole Private element of the internal-mapping type, not only the id
        /// attribute, so any other attributes stored in it are lost too.
        /// </summary>
        public static void RemoveIntId(this tBaseElement obj)
        {
            obj.RemovePrivateAttrib(CIDOperators.attribTypeForInternalMapping);
        }

        public static string GetPrivateName(this tBaseElement obj)
        {
            return obj.GetPrivateAttribValue(CIDOperators.attribTypeForOriginalName, CIDOperators.attribOriginalName);
        }

        public static void SetPrivateName(this tBaseElement obj, string nameValue)
        {
            obj.SetPrivateAttribValue(CIDOperators.attribTypeForOriginalName, CIDOperators.attribOriginalName, nameValue);
        }

        /// <summary>
        /// Matches Private elements by their type. Returns null when there is no Private array; two
        /// elements of the same type throw.
        /// </summary>
        public static tPrivate GetCYMEMEXPrivate(this tBaseElement obj, string privateName)
        {
            if (obj.Private != null) return obj.Private.SingleOrDefault(priv => priv.type == privateName);
            else return null;
        }

        /// <summary>
        /// Returns null when either the Private element or the attribute is missing.
        /// </summary>
        public static string GetPrivateAttribValue(this tBaseElement obj, string privateNode, string attrName)
        {
            
            tPrivate privnode = obj.GetCYMEMEXPrivate(privateNode);
            if (privnode != null)
            {
                XmlAttribute attrib = privnode.GetPrivateAttrib(attrName);
                if (attrib != null)
                {
                    return attrib.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the Private element and the attribute on demand before assigning the value.
        /// After a call, GetPrivateAttribValue with the same keys returns that value.
        /// </summary>
        public static void SetPrivateAttribValue(this tBaseElement obj, string privateNode, string attrName, string value)
        {
            tPrivate privnode = obj.GetCYMEMEXPrivate(privateNode);
            if (privnode == null)
            {
                privnode = new tPrivate() { type = privateNode };
                obj.Private = obj.Private.AddToArray(privnode);
            }

            if (privnode != null)
            {
                XmlAttribute attrib = privnode.GetPrivateAttrib(attrName);
                if (attrib == null)
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // Each new attribute comes from a fresh XmlDocument, under a fixed namespace
                    // URI.
                    attrib = xmldoc.CreateAttribute(attrName, "http://www.vendor.example");
                    privnode.AnyAttr = privnode.AnyAttr.AddToArray(attrib);
                }
                attrib.Value = value;
            }
        }

        /// <summary>
        /// Does nothing when no Private of that type exists. Duplicates make SingleOrDefault throw,
        /// and there is no catch here.
        /// </summary>
        public static void RemovePrivateAttrib(this tBaseElement obj, string privateNode)
        {
            if (obj.Private != null)
            {
                tPrivate privnode = obj.Private.SingleOrDefault(priv => priv.type == privateNode);
                if (privnode != null)
                {
                    obj.Private = obj.Private.DeleteFromArray(privnode);
                }
            }

        }
        
        /// <summary>
        /// A name containing ':' is compared with the qualified Name, prefix included. Any other
        /// name is compared with LocalName, so "x" matches x under any prefix. The first match
        /// wins.
        /// </summary>
        public static XmlAttribute GetPrivateAttrib(this tPrivate priv, string attrName)
        {
            if (priv.AnyAttr != null)
            {
                XmlAttribute attrib;
                if (attrName.Contains(":"))
                {
                    attrib = priv.AnyAttr.FirstOrDefault(at => at.Name == attrName);
                }
                else
                {
                    attrib = priv.AnyAttr.FirstOrDefault(at => at.LocalName == attrName);
                }
                return attrib;
            }
            return null;
        }

        /// <summary>
        /// A null SCL counts as not version 2, which also makes IsVersion2r2 null-safe through
        /// short-circuiting.
        /// </summary>
        public static bool IsVersion2(this SCL scl)
        {
            if (scl == null) return false;
            return (scl.version == "2007" && scl.revision == "B");
        }

        public static bool IsVersion2r2(this SCL scl)
        {
            return scl.IsVersion2() && scl.release > 0;
        }

        /// <summary>
        /// Returns true only when the report and GSE control-block names are Conf and the log
        /// settings are absent or Conf. Services, ReportSettings and GSESettings must be non-null.
        /// </summary>
        public static bool IsDynamicModel(this tIED ied)
        {
            if (ied.Services.ReportSettings.cbName == tServiceSettingsNoDynEnum.Conf &&
                            ((ied.Services.LogSettings == null) || (ied.Services.LogSettings.cbName == tServiceSettingsNoDynEnum.Conf)))
            {
                return ied.Services.GSESettings.cbName == tServiceSettingsNoDynEnum.Conf;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds every GSE Address into exactly four P entries, in the order VLAN-ID,
        /// VLAN-PRIORITY, MAC-Address, APPID. Any other P types are dropped. Only ConnectedAPs with
        /// a non-empty GSE list are visited.
        /// </summary>
        public static void CheckGSEIntegrity(this tCommunication comm)
        {
            IEnumerable<tGSE> gseList = from sNet in comm.SubNetwork
                                        from access in sNet.ConnectedAP.Where(cAP => cAP.GSE.AnyAndNotNull())
                                        from gse in access.GSE
                                        select gse;
            foreach(tGSE gse in gseList)
            {
                tGSE defGse = new tGSE();
                // A missing entry is taken from a freshly built tGSE, which is created again for
                // each GSE.
                tP vlanADD = gse.GetTP("VLAN-ID") ?? defGse.GetTP("VLAN-ID");
                tP vlanPRIOR = gse.GetTP("VLAN-PRIORITY") ?? defGse.GetTP("VLAN-PRIORITY");
                tP mac = gse.GetTP("MAC-Address") ?? defGse.GetTP("MAC-Address"); 
                tP appid = gse.GetTP("APPID") ?? defGse.GetTP("APPID");

                gse.Address = new tP[] { vlanADD, vlanPRIOR, mac, appid };
            }
        }

        /// <summary>
        /// Duplicate P entries of the same type make SingleOrDefault throw.
        /// </summary>
        public static tP GetTP(this tControlBlock cb, string type)
        {
            return cb.Address.SingleOrDefault(adr => adr.type == type);
        }

        /// <summary>
        /// A missing ConfReportControl or ReportSettings yields false instead of throwing.
        /// </summary>
        public static bool CanAddRemoveRCBs(this tServices services)
        {
            return (services.ConfReportControl != null &&
                services.ReportSettings != null &&
                services.ConfReportControl.bufMode == tServiceConfReportControlBufMode.both &&
                services.ReportSettings.cbName != tServiceSettingsNoDynEnum.Fix);
        }

        public static bool CanAddRemoveGCBs(this tServices services)
        {
            return (services.GSESettings != null &&
                services.GSESettings.cbName != tServiceSettingsNoDynEnum.Fix);
        }

        /// <summary>
        /// Both the data-set and the control-block name settings must allow changes.
        /// </summary>
        public static bool CanAddRemoveLCBs(this tServices services)
        {
            return (services.LogSettings != null &&
                services.LogSettings.datSet != tServiceSettingsEnum.Fix &&
                services.LogSettings.cbName != tServiceSettingsNoDynEnum.Fix);
        }

        /// <summary>
        /// Returns 0 when the SMVsc section is absent.
        /// </summary>
        public static uint SMVsMax(this tServices services)
        {
            if (services.SMVsc != null) return services.SMVsc.max;
            else return 0;
        }

        /// <summary>
        /// Finds the entry by ordinal and writes its text to value. When nothing matches, value is
        /// untouched and the method returns false. GetOrdinal does the reverse lookup.
        /// </summary>
        public static bool GetValue(this tEnumType enumType, string ordinal, ref string value)
        {
            tEnumVal enumVal = enumType.EnumVal.SingleOrDefault(enVal => enVal.ord == ordinal);
            if (enumVal == null) return false;
            value = enumVal.Value;
            return true;
        }

        public static bool GetOrdinal(this tEnumType enumType, string value, ref string ordinal)
        {
            tEnumVal enumVal = enumType.EnumVal.SingleOrDefault(enVal => enVal.Value == value);
            if (enumVal == null) return false;
            ordinal = enumVal.ord;
            return true;
        }

        /// <summary>
        /// Returns the type of a DA, BDA, DO or SDO, and null for any other item.
        /// </summary>
        public static String Type(this tUnNaming item)
        {
            if (item is tDA) { return (item as tDA).type; }
            if (item is tBDA) { return (item as tBDA).type; }
            if (item is tDO) { return (item as tDO).type; }
            if (item is tSDO) { return (item as tSDO).type; }
            return null;
        }

        /// <summary>
        /// These template lookups return null when the id is absent and throw on duplicate ids.
        /// </summary>
        public static tLNodeType GetLNodeType(this tDataTypeTemplates dataTypeTemplates, string lntypeID)
        {
            return dataTypeTemplates.LNodeType.SingleOrDefault(lntype => lntype.id == lntypeID);
        }

        public static tDOType GetDOType(this tDataTypeTemplates dataTypeTemplates, string doTypeID)
        {
            return dataTypeTemplates.DOType.SingleOrDefault(dotype => dotype.id == doTypeID);
        }

        public static tDAType GetDAType(this tDataTypeTemplates dataTypeTemplates, string daTypeID)
        {
            return dataTypeTemplates.DAType.SingleOrDefault(daType => daType.id == daTypeID);
        }

        public static tEnumType GetEnumtype(this tDataTypeTemplates dataTypeTemplates, string enumTypeID)
        {
            return dataTypeTemplates.EnumType.SingleOrDefault(enumtype => enumtype.id == enumTypeID);
        }

        /// <summary>
        /// tIdNaming is used as a DOType when it is one, and otherwise must be a DAType, since
        /// daType is used without a null check.
        /// </summary>
        public static tUnNaming GetUnNaming(this tDataTypeTemplates dataTypeTemplates, tIDNaming tIdNaming, string name)
        {
            tUnNaming retval = null;
            tDOType doType = tIdNaming as tDOType;
            tDAType daType = tIdNaming as tDAType;
            if (doType == null)
            {
                retval = daType.BDA.SingleOrDefault(at => at.name == name);
            }
            else
            {
                // In a DOType, SDOs are searched before DAs, so an SDO wins when both share a
                // name.
                retval = doType.Items.OfType<tSDO>().SingleOrDefault(at => at.name == name);
                if (retval == null)
                {
                    retval = doType.Items.OfType<tDA>().SingleOrDefault(at => at.name == name);
                }
            }
            return retval;
        }

        /// <summary>
        /// Finds the single ExtRef with this intAddr and a non-null iedName, then delegates to the
        /// object overload. No match, a duplicate match or missing Inputs all land in the catch,
        /// which reports through ThrowErrorDeveloper.
        /// </summary>
        public static bool RemoveExtRef(this tAnyLN LNParent, String intAdrr, SCL currentSCL)
        {
            try
            {
                tExtRef extrefToRemove = LNParent.Inputs.ExtRef.Single(extref => extref.intAddr == intAdrr && extref.iedName != null);
                return RemoveExtRef(LNParent, extrefToRemove, currentSCL);
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing extref: " + intAdrr);
                return false;
            }
        }

        /// <summary>
        /// A null ExtRef returns true with no change. An emptied Inputs is set to null so no empty
        /// element remains. Without currentSCL only the local removal happens; with it, the result
        /// comes from RemoveExtRefRelatedData.
        /// </summary>
        public static bool RemoveExtRef(this tAnyLN LNParent, tExtRef extRefToRemove, SCL currentSCL = null)
        {
            try
            {
                if (extRefToRemove != null)
                {
                    LNParent.Inputs.ExtRef = LNParent.Inputs.ExtRef.DeleteFromArray(extRefToRemove);
                    if (!(LNParent.Inputs.ExtRef.Any()))
                    {
                        LNParent.Inputs = null;
                    }
                    if (currentSCL != null)
                    {
                        return extRefToRemove.RemoveExtRefRelatedData(currentSCL);
                    }
                    
                }
                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing extref: " + extRefToRemove.intAddr);
                return false;
            }
        }

        public static bool RemoveExtRefs(this tAnyLN LNParent, List<tExtRef> extRefsToRemove, SCL currentSCL = null)
        {
            try
            {
                if (extRefsToRemove.AnyAndNotNull())
                {
                    // Except removes all the listed ExtRefs in one pass, and it also collapses
                    // repeated entries among those that remain.
                    LNParent.Inputs.ExtRef = LNParent.Inputs.ExtRef.Except(extRefsToRemove).ToArray();
                    if (!(LNParent.Inputs.ExtRef.Any()))
                    {
                        LNParent.Inputs = null;
                    }
                    if (currentSCL != null)
                    {
                        // The cleanup results are ignored here, so this method returns true even
                        // when a cleanup returns false.
                        extRefsToRemove.ForEach(ext => ext.RemoveExtRefRelatedData(currentSCL));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing extrefs: " + LNParent.GetPrefixlnClassInst());
                return false;
            }
        }

        /// <summary>
        /// Takes every ExtRef in the SCL and drops the one being removed before any check, because
        /// otherwise it would count as still using its source. An ExtRef pointing at the first IED
        /// stops here. Otherwise, its control block is removed when no remaining ExtRef shares its
        /// iedName, srcLDInst and srcCBName. The publisher LN check then receives the reduced list.
        /// </summary>
        public static bool RemoveExtRefRelatedData(this tExtRef extRefToRemove, SCL currentSCL)
        {
            try
            {
                if (extRefToRemove == null) return true;
                var extRefList = currentSCL.GetAllExtRefs();
                extRefList.Remove(extRefToRemove);
                if (currentSCL.IED[0].name == extRefToRemove.iedName) return true;
                if (!extRefList.Any(extRef => extRef.iedName == extRefToRemove.iedName && extRef.srcLDInst == extRefToRemove.srcLDInst && extRef.srcCBName == extRefToRemove.srcCBName)) currentSCL.RemoveControlBlock(extRefToRemove);
                if (!string.IsNullOrEmpty(extRefToRemove.iedName)) return RemovePublisherLNIfNotInUse(extRefToRemove.iedName, extRefToRemove.ldInst, extRefToRemove.lnClass, extRefToRemove.prefix, extRefToRemove.lnInst, null, currentSCL, null, extRefList);
                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing extref: " + extRefToRemove.intAddr);
                return false;
            }
        }

    }
}
