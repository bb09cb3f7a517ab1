using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using CFType = Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators.CFType;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        #region IED
        /// <summary>
        /// Only the first IED of the related SCL is scanned, whatever ied is passed. A DOI whose
        /// name is missing from its LNodeType, or appears there twice, makes Single throw.
        /// </summary>
        public static IEnumerable<tDOI> GetCFDOIs(this IED ied, CFType cfType)
        {
            var dataTypeTemplates = ied.RelatedSCL.DataTypeTemplates;
            foreach(var lDevice in GetAllLDevices(ied.RelatedSCL.IED[0]))
            {
                var allLn = GetAllLNodes(lDevice);
                foreach(var ln in allLn.Where(ln => ln.DOI != null))
                {
                    var lnType = dataTypeTemplates.GetLNodeType(ln.lnType);
                    foreach(var doi in ln.DOI)
                    {
                        var tDO = lnType.DO.Single(tdo => tdo.name == doi.name);
                        var doType = dataTypeTemplates.GetDOType(tDO.type);
                        // To get only cdc-generic ACSI
                        if (CIDOperators.CDCCF[cfType].Contains(doType.cdc))
                        {
                            if (doType.ExtractRelatedDAs(dataTypeTemplates).Any(da => da.fc == tFCEnum.CF))
                            {
                                yield return doi;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This method returns all the LDevices defined in the ICD/IID file, found through all the servers of all the Access Points.
        /// </summary>
        /// <param name="ied"></param>
        /// <returns></returns>
        public static IEnumerable<tLDevice> GetAllLDevices(this tIED ied)
        {
            return ied.AccessPoint.Where(ap => ap.Server != null)
                                                     .SelectMany(ap => ap.Server)
                                                     .SelectMany(serv => serv.LDevice)
                                                     .WhereNotNull();
        }
        /// <summary>
        /// This method take an IED and a LDservice (LN) Instance name, to then return the LDevice contained in any of its AccessPoints that has the specified LN0.INST attribute.
        /// </summary>
        /// <param name="ied">Reference to an IED</param>
        /// <param name="ldinst">LDevice Instance Name (inst attribute of LN0 for any LDevice contained in any accesspoints of the ied)</param>
        /// <returns>the first LDevice with the specified LN0.INST</returns>
        public static tLDevice GetLDevice(this tIED ied, string ldinst)
        {
            // SingleOrDefault throws if two LDevices share an inst. An LDevice with a null inst
            // throws on Equals.
            return ied.GetAllLDevices().SingleOrDefault(ld => ld.inst.Equals(ldinst));
        }
        /// <summary>
        /// This method takes an IED and an LDevice for argument and returns the AccessPoint that contains such LDevice. Search is made accross all the access points and all the servers defined in the IED.
        /// </summary>
        /// <param name="ied">Reference to an IED</param>
        /// <param name="ld">LDevice to be searched among all access points in the IED</param>
        /// <returns>first AccessPoint in the ied containing the LDevice</returns>
        public static tAccessPoint GetAPcontainingLD(this tIED ied, tLDevice ld)
        {
            foreach(tAccessPoint ap in ied.AccessPoint.Where(ap => ap.Server != null))
            {
                // Matching is by reference through Contains, so the LDevice must come from this
                // IED's tree, not a copy of it.
                if (ap.Server.Any(serv => serv.LDevice.Contains(ld))) return ap;
            }
            return null;
        }
        /// <summary>
        /// Returns a list of LDevices (one for each AccessPoint that has its LNs contained in the AP element 
        /// (not in any of it servers. These LDevices do not have such name explicitly defined, but inherit the name of its containing AccessPoint)
        /// </summary>
        /// <param name="ied"></param>
        /// <returns></returns>
        public static IEnumerable<tLDevice> GetServerlessLDevices(this tIED ied)
        {
            // Serverless access points get a new LDevice built with inst "LD0". The LN list is
            // shared with the access point, so changes to it reach the access point.
            return ied.AccessPoint.Where(ap => ap.LN != null && ap.LN.Any()).Select(ap => new tLDevice() { inst = "LD0", LN = ap.LN});
        }

        public static tAccessPoint GetAP(this tIED ied, string apName)
        {
            try
            {
                tAccessPoint targetAP = ied.AccessPoint.Single(ap => ap.name == apName);

                // An access point with ServerAt is replaced by the access point it names. The
                // result is null when that name is absent; when it is duplicated, or apName itself
                // is absent or duplicated, the catch returns null.
                if (targetAP.ServerAt != null) // It has a server
                {
                    // the child server must exist
                    targetAP = ied.AccessPoint.SingleOrDefault(ch => ch.name == targetAP.ServerAt[0].apName);
                }
                return targetAP;
            }
            catch(Exception)
            {
                return null;
            }
        }

        #endregion IED
        #region tAccessPoint
        public static tLDevice GetLDevice(this tAccessPoint ap, string ldinst)
        {
            // Only the first server of the access point is searched.
            if (!ap.Server.AnyAndNotNull() || ap.Server[0].LDevice == null) return null;

            return ap.Server[0].LDevice.SingleOrDefault(ch => ch.inst == ldinst);
        }

        #endregion tAccessPoint
        #region tLDevice
        public static List<tAnyLN> GetAllLNodes(this tLDevice lDev)
        {
            if (lDev != null)
            {
                // LN0 always comes first, even when it is null.
                var resultWithLN0 = new List<tAnyLN>() { lDev.LN0 };
                if (lDev.LN != null)
                {
                    resultWithLN0.AddRange(lDev.LN);
                }
                return resultWithLN0;
            }
            return new List<tAnyLN>();
        }

        public static tLN FindLNode(this tLDevice ldevice, string lnClass, string instance, string prefix)
        {
            if (ldevice.LN == null) return null;
            // Cannot use this method to look for a LN0 because LN0.inst = "" and
            // When there is no prefix, both LN.Prefix and the argument prefix should be ""
            return ldevice.LN.SingleOrDefault(ln => ln.lnClass == lnClass && ln.inst == instance &&
                                           (ln.prefix == prefix || (string.IsNullOrEmpty(ln.prefix) && string.IsNullOrEmpty(prefix))));
        }
        public static tAnyLN FindAnyLNode(this tLDevice ldevice, string lnClass, string instance, string prefix)
        {
            if (ldevice.LN == null) return null;
            // LN0 matches on lnClass alone, so instance and prefix are ignored. An LDevice with
            // LN0 but no LN list returns null before LN0 is checked.
            if (ldevice.LN0.lnClass == lnClass) return ldevice.LN0;

            return ldevice.FindLNode(lnClass, instance, prefix);
        }
        #endregion tLDevice
        #region TFCDA And Desc, Extref

        /// <summary>
        /// This method extracts the description of an FCDA element based on its 
        /// </summary>
        /// <param name="ldInst">LDevice name or LN0 instance</param>
        /// <param name="lnClass">LNode class</param>
        /// <param name="lnInst">LNode instance</param>
        /// <param name="doName">The name of the accessed Data.
        /// It shall be the complete name of the accessed DO, not just the name of the DO at the top-level of the LN.
        /// This is specified in an FCD (File Header plus FCDs); see IEC 61850-6 and 61850-7-2</param>
        /// <param name="daName">A concatenated names of DA(s) and BDA(s) based on SDO(s) and DO;</param>
        /// <returns>The description of an FCDA or string.empty if no description is found</returns>
        public static string FCDADescription(this tIED ied, string ldInst, string lnClass, string prefix, string lnInst, string doName, string daName)
        {
            // Single throws when ldInst is absent or duplicated; this method does not catch that.
            tAnyLN lnode = ied.GetAllLDevices().Single(ld => ld.inst == ldInst).FindAnyLNode(lnClass, lnInst, prefix);
            if (lnode == null) { CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Normal, $"LNode referenced in FCDA not found {prefix}{lnClass}{lnInst}"); return string.Empty; }

            if (string.IsNullOrEmpty(doName))
            {
                return lnode.desc;
            }

            // The first element names the DOI, and each later element names an SDI nested inside
            // the previous one. Single throws when a level is missing.
            string[] dois = doName.Split(separator: '.');
            tDOI doi = lnode.DOI?.SingleOrDefault(doi => doi.name == dois[0]);
            if (doi != null)
            {
                tSDI c = null;
                IEnumerable<tSDI> cList = doi.SDI;
                for (int i = 1; i < dois.Count(); i++)
                {
                    c = cList.Single(sdi => sdi.name == dois[i]);
                    cList = c.SDI;
                }


                // Only a DO or SDO description is returned; a reference that names a DA yields an
                // empty string. A null daName is treated as empty.
                if (!string.IsNullOrEmpty(daName)) return string.Empty;
                tDAI d;

                if (c != null)
                {
                    // The description is taken from the first value of the DAI named "d" at the
                    // deepest SDI reached, or on the DOI when doName has a single part.
                    d = c.DAI.SingleOrDefault(da => da.name == "d");
                }
                else
                {
                    d = doi.DAI.SingleOrDefault(da => da.name == "d");
                }
                if (d != null && d.Val != null)
                {
                    return d.Val[0].Value; // Return the value of in the Val element of the Description DAI
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks if the FCDA is valid. This implies:
        /// - The FCDA references a LD valid in the SCL
        /// - The FCDA references a LN valid in the LD referenced
        /// - If the doName of the FCDA is not null or empty, it checks that the doName defines a DO or SDO in the LNType of the LN referenced, and a path between them.
        /// - If the daName is not null or empty, it checks that the daName defines a DA or BDA in the DOType referenced by the doName of the FCDA, and a path between them
        /// </summary>
        /// <param name="fcda">FCDA to validate</param>
        /// <param name="scl">Local SCL that references FCDA</param>
        /// <returns>True if FCDA is valid, False if not</returns>
        public static bool CheckFCDA(this tFCDA fcda, SCL scl)
        {
            try
            {
                tDataTypeTemplates dataTypeTemplates = scl.DataTypeTemplates;
                // Only LDevices under servers of the first IED are searched. Serverless LDevices
                // from GetServerlessLDevices never match.
                tLDevice ld = scl.IED[0].GetAllLDevices().SingleOrDefault(ld => ld.inst == fcda.ldInst);
                if (ld == null) return false; // LDevice referenced in FCDA is not found or is implicit in AccessPoint LN0

                tAnyLN lnode = ld.FindAnyLNode(fcda.lnClass, fcda.lnInst, fcda.prefix); // LNode referenced in LDevice not found
                if (lnode == null) return false;

                string doName = fcda.doName;
                if (string.IsNullOrEmpty(doName)) return true; // no more checking needed. There is a valid LD and LN

                tLNodeType lnType = dataTypeTemplates.LNodeType.Single(lnType => lnType.id == lnode.lnType); // obtain the LNType template of the referenced LN
                string[] dois = doName.Split('.');
                tDO tDO = lnType.DO.SingleOrDefault(tDO => tDO.name == dois[0]);
                if (tDO == null) return false; // DO in doName was not found

                // Now we get the DOType referenced by the DO
                tDOType doType = dataTypeTemplates.DOType.SingleOrDefault(tdo => tdo.id == tDO.type);
                // A null doType throws here. The catch below logs the error and reports the FCDA
                // as invalid.
                for (int i = 1; i < dois.Count(); i++)
                {
                    // if doType is null, then it will throw the exception and it will report the FCDA as invalid
                    tSDO tSDO = doType.Items.OfType<tSDO>().SingleOrDefault(sdo => sdo.name == dois[i]);
                    if (tSDO == null) return false;
                    doType = dataTypeTemplates.DOType.Single(dot => dot.id == tSDO.type); // none of the reference SDO is null
                }

                // if we are there, this means that all the DOs defined in the DoName of the FCDA are valid, and we have arrived to a DOKey with DoType reference.
                string daName = fcda.daName;
                if (string.IsNullOrEmpty(daName)) return true; // The daName is not defined, and all the rest is valid
                string[] dais = daName.Split('.');
                tAbstractDataAttribute tDA = doType.Items.OfType<tDA>().SingleOrDefault(d => d.name == dais[0]);
                // if tDA is null, it will be used in the next loop. There will still be FCDAs (those referencing database elements) that will have the daName empty but the doName not.

                for (int i = 1; i < dais.Count(); i++)
                {
                    // A null tDA with a multi-part daName throws here and is reported as invalid
                    // through the catch. With a one-part daName it reaches the null check below.
                    string datype = tDA.type;
                    tDA = dataTypeTemplates.DAType.Single(da => da.id == datype).BDA.Single(bda => bda.name == dais[i]);
                }

                if (tDA == null) return false; // DA was not found

                return true; // There is a valid LD, LN, DO and DA defined in the IED

            }
            catch(Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.NoLocalCheck, $"Error checking FCDA {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null for any malformed or unmatched path instead of throwing, except where a
        /// step below throws on a duplicate or a short path.
        /// </summary>
        public static tAbstractDataAttribute CheckDAPath(this SCL scl, string Path, Dictionary<string, string[]> ValidDAs = null, tFCEnum[] ValidFCs = null)
        {
            /*LD0 / LLN0$ GO.GsEna
             * LD0 / CSWI1.Pos.stVal
             * */
            // 1. First we locate the first path separator
            int index = Path.IndexOf('/');
            // A path with no '/' or with '/' as its first character has no LDevice name and is
            // rejected.
            if (index <= 0) return null;
            string LDName = Path.Substring(0, index); // we keep the LDname

            if (Path.Length <= index + 1) return null; // then there is nothing left to check

            index = index + 1; // now we skip the '/' char

            // we keep the string from the '/' onwards
            string _path = Path.Substring(index);

            // now we split the string
            string[] paths = _path.Split('.');

            // if less than three then it is not correct, we stop
            if (paths.Count() < 3) return null;

            // now we need to get the LNode related to the LN DI
            tDataTypeTemplates dataTypeTemplates = scl.DataTypeTemplates; // we list the DTTs
            tLDevice ld = scl.IED[0].GetLDevice(LDName); // we get the LDevice
            if (ld == null) return null;

            // Only LNs that carry DOI entries can match. The name compared is prefix+lnClass+inst,
            // for example "CSWI1", or just "LLN0" for LN0.
            tAnyLN lnode =
                ld.GetAllLNodes().Where(ln => ln.DOI != null)
                    .SingleOrDefault(ln => ln.GetPrefixlnClassInst() == paths[0]); // we get the lnode from the splitted list of paths
            if (lnode == null) return null;

            // now we can take the first path to form the lnode reference
            paths = paths.DeleteRangeFromArray(0, 1);


            var doTypeDoName = lnode.GetDOTypeDoname(scl, paths.ToList());

            if (doTypeDoName.Key != null)// Validate the uniqueness of the result
            {
                // daName is every path element after the DO and SDO names. For Pos.stVal the DO
                // part counts 1, so daName is "stVal". For GO.GsEna it is "GsEna".
                string daName = string.Join(".", paths,
                    doTypeDoName.Value.Split('.').Count(), paths.Count() - doTypeDoName.Value.Split('.').Count());
                // With ValidDAs given, the DA path must be listed under the CDC of the resolved
                // DOType; a CDC that is not a key rejects the path.
                if (ValidDAs == null || (ValidDAs.ContainsKey(doTypeDoName.Key.cdc) &&
                                         ValidDAs[doTypeDoName.Key.cdc].Any(at => at == daName)))
                {
                    var daNames = daName.Split('.');
                    tAbstractDataAttribute dataAttribute =
                        doTypeDoName.Key.Items.OfType<tDA>().SingleOrDefault(d => d.name == daNames[0]);
                    // The FC filter looks at the top-level DA only. When that DA is absent, the FC
                    // test fails and the method returns null.
                    if (ValidFCs == null ||
                        (ValidFCs != null && dataAttribute is tDA && ValidFCs.Contains((dataAttribute as tDA).fc)))
                    {
                        dataAttribute = dataTypeTemplates.GetDA(doTypeDoName.Key, daName);

                        return dataAttribute;
                    }
                }
            }
            return null; // No found
        }
        #endregion TFCDA And Desc
        #region tExtref And FCDA
        /// <summary>
        /// This method takes an SCL and an FCDA to return the DOType referenced by it.
        /// </summary>
        /// <param name="fcda">Valid FCDA element</param>
        /// <param name="scl">SCL containing the FCDA</param>
        /// <returns>tDOType or null if wasn't found</returns>
        public static tDOType GetDOTypeFromFCDA(this tFCDA fcda, tIED ied, tDataTypeTemplates dataTypeTemplates)
        {
            return GetDOType(fcda.ldInst, fcda.lnClass, fcda.lnInst, fcda.prefix, fcda.doName, ied, dataTypeTemplates);
        }

        /// <summary>
        /// Any lookup failure, such as a missing or duplicate LDevice or DO, or a null LN, comes
        /// back as null.
        /// </summary>
        private static tDOType GetDOType(string ldInst, string lnClass, string lnInst, string prefix, string doName, tIED ied, tDataTypeTemplates dataTypeTemplates)
        {
            if (doName == null) return null;
            try
            {
                tAnyLN lnode = ied.GetAllLDevices().Single(ld => ld.inst == ldInst).FindAnyLNode(lnClass, lnInst, prefix);
                return GetDOType(doName, lnode, dataTypeTemplates);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// This method takes a DOType found by its name (t validated against) a LNode and returns the tDOType
        /// </summary>
        /// <param name="doName">This means the name of a DO or SDO in a LNType of some LNode</param>
        /// <param name="lnode"></param>
        /// <param name="dataTypeTemplates"></param>
        /// <returns></returns>
        private static tDOType GetDOType(string doName, tAnyLN lnode, tDataTypeTemplates dataTypeTemplates)
        {
            if (doName == null) return null;
            try
            {

                // Every step uses Single, so a duplicate or missing DO, SDO or type ends in the
                // catch and returns null.
                tLNodeType lnType = dataTypeTemplates.LNodeType.Single(lnType => lnType.id == lnode.lnType);

                string[] dois = doName.Split('.');
                tDO tDO = lnType.DO.Single(tDO => tDO.name == dois[0]);
                tDOType doType = dataTypeTemplates.DOType.Single(tdo => tdo.id == tDO.type);

                for (int i = 1; i < dois.Count(); i++)
                {
                    tSDO tSDO = doType.Items.OfType<tSDO>().Single(sdo => sdo.name == dois[i]);
                    doType = dataTypeTemplates.DOType.Single(dot => dot.id == tSDO.type);
                }

                return doType;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Takes a rooted path like Do.Sdo.Dad.Bda and returns  the tDOType referenced up to "Sdo" and the "Dad.Bda" part.
        /// </summary>
        /// <param name="lnode"></param>
        /// <param name="scl"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static KeyValuePair<tDOType, string> GetDOTypeDoname(this tAnyLN lnode, SCL scl, List<string> paths)
        {
            // Example: paths ["Pos","stVal"] gives the DOType of Pos and the string "Pos".
            // ["A","phsA","cVal","mag"] gives the DOType of phsA and "A.phsA". A DO name not in
            // the LNodeType gives a null key.
            int i = 0;
            string doName = "";
            tDO tDO = scl.DataTypeTemplates.GetLNodeType(lnode.lnType).DO.SingleOrDefault(tdo => tdo.name == paths[i]);
            if (tDO == null) return default(KeyValuePair<tDOType, string>);
            tSDO tSDO;

            doName = paths[i];
            i++;
            tDOType doType = scl.DataTypeTemplates.GetDOType(tDO.type);
            // Walks SDOs for as long as the next path element names one. paths[i] throws when the
            // path runs out on an SDO, so the caller must leave at least one DA name after the DO
            // part.
            while ((tSDO = doType.Items.OfType<tSDO>().SingleOrDefault(d => d.name == paths[i])) != null)
            {
                doName += $".{paths[i]}";
                doType = scl.DataTypeTemplates.DOType.Single(dot => dot.id == tSDO.type);
                i++;
            }

            return new KeyValuePair<tDOType, string>(doType, doName);
        }

        public static tAbstractDataAttribute GetDAFromFCDA(this tFCDA fcda, tIED ied, tDataTypeTemplates dataTypeTemplates)
        {
            // A null daName returns null, but an empty one is passed on to GetDA.
            if (fcda.daName == null) return null;
            tDOType doType = fcda.GetDOTypeFromFCDA(ied, dataTypeTemplates);
            if (doType != null)
            {
                return dataTypeTemplates.GetDA(doType, fcda.daName);
            }
            return null;
        }


        public static tAbstractDataAttribute GetDAFromExtref(this tExtRef extref, tIED ied, tDataTypeTemplates dataTypeTemplates)
        {
            if (extref.daName == null) return null;

            tDOType doType = GetDOType(extref.ldInst, extref.lnClass, extref.lnInst, extref.prefix, extref.doName, ied, dataTypeTemplates);
            if (doType != null)
            {
                return dataTypeTemplates.GetDA(doType, extref.daName);
            }
            return null;
        }

        public static tAbstractDataAttribute GetDAFromExtref(this tExtRef extref, tAnyLN ln, tDataTypeTemplates dataTypeTemplates)
        {
            if (extref.daName == null) return null;

            tDOType doType = GetDOType(extref.doName, ln, dataTypeTemplates);
            if (doType != null)
            {
                return dataTypeTemplates.GetDA(doType, extref.daName);
            }
            return null;
        }
        #endregion tExtref And FCDA
        #region tFCDA
        public static string GetIECPathFromFCDA(this tFCDA fcda)
        {
            // Example: ldInst "LD0", prefix "", lnClass "CSWI", lnInst "1", doName "Pos", daName
            // "stVal" gives "LD0/CSWI1.Pos.stVal". daName is appended only when doName is present.
            string path61850 = fcda.ldInst + "/" + fcda.prefix + fcda.lnClass + fcda.lnInst;
            if (!string.IsNullOrWhiteSpace(fcda.doName))
            {
                path61850 = path61850 + "." + fcda.doName;

                if (!string.IsNullOrWhiteSpace(fcda.daName))
                {
                    path61850 = path61850 + "." + fcda.daName;
                }
            }
            return path61850;
        }

        public static string GetFCDADescription(this tFCDA fcda, tIED ied)
        {
            return ied.FCDADescription(fcda.ldInst, fcda.lnClass, fcda.prefix, fcda.lnInst, fcda.doName, fcda.daName);
        }

        public static string GetFCDPath(this tFCDA fcda)
        {
            // Here the prefix sits between two slashes, so an empty prefix gives "LD0//CSWI1/Pos".
            string path61850 = fcda.ldInst + "/" + fcda.prefix + "/" + fcda.lnClass + fcda.lnInst;
            if (!string.IsNullOrWhiteSpace(fcda.doName))
            {
                path61850 = path61850 + "/" + fcda.doName;
            }
            return path61850;
        }

        public static string GetFCDAPath(this tFCDA fcda)
        {
            string path61850 = fcda.GetFCDPath();
            if (!string.IsNullOrWhiteSpace(fcda.daName))
            {
                path61850 = path61850 + "." + fcda.daName;
            }
            return path61850;
        }
        #endregion tFCDA

        #region tAnyLN
        /// <summary>
        /// Report and log control blocks come from any LN; GOOSE and sampled value control blocks
        /// come only from LN0. A null dataSetName returns every block, and otherwise only blocks
        /// bound to that data set.
        /// </summary>
        public static IEnumerable<tControl> GetContainedCBs(this tAnyLN ln, string dataSetName = null)
        {
            List<tControl> retVal = new List<tControl>();

            if (ln.ReportControl.AnyAndNotNull())
            {
                retVal.AddRange(ln.ReportControl);
            }

            if (ln.LogControl.AnyAndNotNull())
            {
                retVal.AddRange(ln.LogControl);
            }

            tLN0 lN0 = ln as tLN0;
            if (lN0 != null)
            {
                if (lN0.GSEControl.AnyAndNotNull())
                {
                    retVal.AddRange(lN0.GSEControl);
                }

                if (lN0.SampledValueControl.AnyAndNotNull())
                {
                    retVal.AddRange(lN0.SampledValueControl);
                }
            }

            if (dataSetName != null)
            {
                return retVal.Where(cb => cb.datSet == dataSetName);
            }
            return retVal;
        }

        public static string GetRef61850(this tAnyLN node)
        {
            string result = GetPrefixlnClassInst(node);
            if (!string.IsNullOrEmpty(node.desc))
            {
                result += " - " + node.desc;
            }
            return result;
        }

        public static string GetlnPrefix(this tAnyLN node)
        {
            if (node is tLN tLN)
            {
                return tLN.prefix;
            }
            return string.Empty;
        }
        public static string GetlnClass(this tAnyLN node)
        {
            if (node is tLN tLN)
            {
                return tLN.lnClass;
            }
            if (node is tLN0 tLN0)
            {
                return tLN0.lnClass;
            }
            return string.Empty;
        }

        public static string GetPrefixlnClass(this tAnyLN node)
        {
            if (node is tLN tLN)
            {
                return $"{tLN.prefix}{tLN.lnClass}";
            }
            if (node is tLN0 tLN0)
            {
                return tLN0.lnClass;
            }
            return string.Empty;
        }

        public static string GetLNodeInst(this tAnyLN node)
        {
            if (node is tLN tLN)
            {
                // A null inst becomes "". LN0 and other node types have no instance here.
                return tLN.inst ?? "";
            }
            return string.Empty;
        }

        public static string GetPrefixlnClassInst(this tAnyLN node)
        {
            return $"{node.GetPrefixlnClass()}{node.GetLNodeInst()}";
        }

        #endregion tAnyLN

        /// <summary>
        /// Each counter is read from NamPlt and written back as a decimal string. With reset, every
        /// counter present becomes 1. With initializeOnly, only missing or unparsable values are
        /// set to 1. All update flags end up false.
        /// </summary>
        public static void UpdateRevisions(this tAnyLN ln, Cymemex.Common.ICFDataManager.Models.IED ied, string ldInst, bool reset = false, bool initializeOnly = false)
        {
            ln.IncreaseConfigRev(reset, initializeOnly);
            ln.IncreaseParamRev(reset, initializeOnly);
            ln.IncreaseValRev(reset, initializeOnly);
            ln.IncreaseConfRev(reset, initializeOnly, ied, ldInst);
        }

        private static void IncreaseConfigRev(this tAnyLN ln, bool reset, bool initializeOnly)
        {
            var confRevDAI = ln.GetDOI("NamPlt")?.GetDAI("configRev");
            if (confRevDAI != null)
            {
                // A missing or non-numeric value, or a reset, restarts the counter at 1; otherwise
                // the stored value is kept unless the update flag is set.
                if (reset || !uint.TryParse(confRevDAI.GetValue(0), out uint newRevision))
                {
                    newRevision = 1;
                }
                else if (ln.ConfigRevUpdate && !initializeOnly)
                {
                    // configRev moves by one per update, so 5 becomes 6. A stored value of
                    // uint.MaxValue wraps to 0, because this runs unchecked by default.
                    newRevision++;
                }

                confRevDAI.SetValue(newRevision.ToString());
            }
            // The flag is cleared even when NamPlt or configRev is absent, so a pending change is
            // dropped and not carried to a later call.
            ln.ConfigRevUpdate = false;
        }

        private static void IncreaseParamRev(this tAnyLN ln, bool reset, bool initializeOnly)
        {
            var confRevDAI = ln.GetDOI("NamPlt")?.GetDAI("paramRev");
            if (confRevDAI != null)
            {
                if (reset || !uint.TryParse(confRevDAI.GetValue(0), out uint newRevision))
                {
                    newRevision = 1;
                }
                else if (ln.ParamRevUpdate && !initializeOnly)
                {
                    // paramRev moves by 10000 per update, so 3 becomes 10003; a value above
                    // uint.MaxValue - 10000 wraps around.
                    newRevision += 10 * 1000;
                }

                confRevDAI.SetValue(newRevision.ToString());
            }
            // The flag is cleared whether or not the DAI exists, so each change is counted at most
            // once.
            ln.ParamRevUpdate = false;
        }

        private static void IncreaseValRev(this tAnyLN ln, bool reset, bool initializeOnly)
        {
            var confRevDAI = ln.GetDOI("NamPlt")?.GetDAI("valRev");
            if (confRevDAI != null)
            {
                if (reset || !uint.TryParse(confRevDAI.GetValue(0), out uint newRevision))
                {
                    newRevision = 1;
                }
                else if (ln.ValRevUpdate && !initializeOnly)
                {
                    // valRev moves by the same 10000 step as paramRev, so 20001 becomes 30001.
                    newRevision += 10 * 1000;
                }

                confRevDAI.SetValue(newRevision.ToString());
            }
            ln.ValRevUpdate = false;
        }
    }
}
