/*
 * Locates one data attribute instance in an IED's SCL model and reads or writes its value. Each
 * constructor first tries to find an existing DAI, either from a slash path containing "/DAI" or
 * from a DOI and a dotted attribute name. If none is found, it falls back to LookForDA, which
 * walks the DataTypeTemplates from the logical node type through DO, SDO, DA and BDA definitions
 * to record the basic type, any enum type and the type-side DA or BDA. GetValue reads from
 * whichever of DAI, DA or BDA is present. SetValue builds the missing DOI/SDI/DAI chain under
 * TargetLNode from the parsed path before writing. The setting-group methods count and check the
 * values held by the DAI.
 */
using System;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public class DAIHandler
    {
        /// <summary>
        /// Path-based constructor: a path without "/DAI" returns at once, leaving every field unset
        /// and IsSCLPath false.
        /// </summary>
        public DAIHandler(DataUnit dataUnit, string sclpath, bool showWarningIfNotExists= true)
        {
            if (!sclpath.Contains("/DAI"))
                return;

            sclPathToDAI = sclpath;
            sourceDataUnit = dataUnit;
            var found = CIDOperators.FindEquivalentInSCL(dataUnit, sclPathToDAI, showWarningIfNotExists);
            // An IED data unit is its own IED; any other unit uses its IED ancestor, whose related
            // SCL supplies the type templates.
            ied = (dataUnit is IED) ? dataUnit as IED : dataUnit.GetParent<IED>();
            dataTypeTemplates = ied.RelatedSCL.DataTypeTemplates;
            IsSCLPath = true;
            DAI = found as tDAI;
            // The type-side definition is needed when no DAI exists yet or when enum values are
            // mapped. Any exception from the template walk, such as a Single or SingleOrDefault
            // finding several matches, becomes Error plus a developer warning instead of
            // propagating.
            if (DAI == null || ied.EnumValuesToCID == true
)
            {
                try
                {
                    LookForDA(sourceDataUnit, sclPathToDAI);
                }
                catch (Exception)
                {
                    Error = true;
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("DA not found for DAi in sclpath: " + sclPathToDAI);
                }
            }
        }

        /// <summary>
        /// DOI-based constructor: daiName is a dot-separated path below the DOI, for example
        /// "origin.orCat". A null doi leaves DAI null, so the template walk runs.
        /// </summary>
        public DAIHandler(DataUnit dataUnit, tDOI doi, string daiName, bool showWarningIfNotExists = true)
        {
            sclPathToDAI = daiName;
            sourceDataUnit = dataUnit;

            ied = (dataUnit is IED) ? dataUnit as IED : dataUnit.GetParent<IED>();
            dataTypeTemplates = ied.RelatedSCL.DataTypeTemplates;
            IsSCLPath = false;
            DOI = doi;
            DAI = (doi != null) ? doi.GetDAI(daiName) : null;
            if (DAI == null || ied.EnumValuesToCID == true
)
            {
                try
                {
                    LookForDA(dataUnit, sclPathToDAI);
                }
                catch (Exception)
                {
                    Error = true;
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("DA not found for DAi in sclpath: " + sclPathToDAI);
                }
            }

        }
        /// <summary>
        /// Fills TargetLNode, dataSclPath, Btype, enumType and DA or BDA. An early return leaves
        /// Btype null, so the Btype getter repeats this walk on each read.
        /// </summary>
        private void LookForDA(DataUnit dataUnit, string sclpath)
        {
            if (IsSCLPath)
            {
                //The intId/lnName/doiName should be in the begininning of the sclPath
                var doiStart = sclpath.IndexOf("/DOI");
                var lnName = sclpath.Substring(0, doiStart);
                TargetLNode = CIDOperators.FindEquivalentInSCL(dataUnit, lnName, true) as tAnyLN;
                if (TargetLNode == null)
                {
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("DO not found in sclpath: " + sclpath);
                    return;
                }
                // Drops the "/" before "DOI" and splits the rest at '/'. From each segment it
                // keeps the text between the first two single quotes, so a segment like X'Pos'
                // yields "Pos"; element 0 is the DO name.
                dataSclPath = (sclpath.Substring(doiStart + 1, sclpath.Length - doiStart - 1)).Split('/').Select(d => d.Split('\'')[1]).ToArray();
            }
            else
            {
                var intID = DOI.GetIntId();
                // Only the first IED of the related SCL is searched. SingleOrDefault throws if two
                // logical nodes hold a DOI with this intId, and the constructor catches that.
                var lnodes = ied.RelatedSCL.IED[0].GetAllLDevices().SelectMany(lD => lD.GetAllLNodes());

                TargetLNode = lnodes.SingleOrDefault(ln => ln.DOI.AnyAndNotNull(d => d.GetIntId() == intID));
                if (TargetLNode == null)
                {
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("DO not found lnode in IntID: " + intID);
                    return;
                }
                // Prefixing the DOI name gives the same layout as the path case: DOI "Pos" with
                // "origin.orCat" gives ["Pos","origin","orCat"].
                dataSclPath = (DOI.name + "." + sclpath).Split('.');
            }
            var dotype = dataTypeTemplates.GetLNodeType(TargetLNode.lnType).DO.SingleOrDefault(d => d.name == dataSclPath[0]);
            if (dotype == null)
            {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper(dataSclPath[0] + " DO not found in sclpath: " + sclpath);
                return;
            }
            targetdoType = dataTypeTemplates.GetDOType(dotype.type);

            // Consumes leading path elements that name SDOs, descending into each SDO's DOType. i
            // stops at the first element that is not an SDO of the current type, and that element
            // is taken as the DA name.
            var i = 1;
            tSDO sdotype;
            do {
                var targetdoItems = targetdoType.Items.OfType<tSDO>();
                sdotype = targetdoItems.SingleOrDefault(sdo => sdo.name == dataSclPath[i]);
                if (sdotype != null)
                {
                    targetdoType = dataTypeTemplates.DOType.Single(doty => doty.id == sdotype.type);
                    i++;
                }
            } while (sdotype != null);

            //Ignoring warnings for DA that are not included
            //Warnings for DA in DAI and for DAI should be done in DAI import
            var count = dataSclPath.Count();

            var daTargetItems = targetdoType.Items.OfType<tDA>();
            var tDataAttrib = daTargetItems.SingleOrDefault(da => da.name == dataSclPath[i]) as tAbstractDataAttribute;


            // Any remaining elements name BDAs, each looked up in the DAType of the previous
            // attribute; for ["Pos","origin","orCat"], origin is the DA and orCat its BDA.
            i++;
            while (i < count)
            {
                var datype = dataTypeTemplates.DAType.Single(daty => daty.id == tDataAttrib.type);
                tDataAttrib = datype.BDA.SingleOrDefault(bda => bda.name == dataSclPath[i]);
                i++;
            }

            // At most one of DA and BDA ends non-null, depending on whether the path stopped at a
            // DA or went on into BDAs.
            if (tDataAttrib != null)
            {
                Btype = tDataAttrib.bType;
                // enumType is only set when EnumValuesToCID is on, so the enum conversion in
                // GetValue and SetValue is skipped otherwise.
                if (Btype == "Enum" && ied.EnumValuesToCID == true)
                    enumType = dataTypeTemplates.EnumType.SingleOrDefault(en => en.id == tDataAttrib.type);

                DA = tDataAttrib as tDA;
                BDA = tDataAttrib as tBDA;
            }
            
        }

        private string _btype;
        public string Btype
        {
            get
            {
                // Handlers that found their DAI in the constructor never ran the template walk, so
                // the basic type is resolved on first use.
                if (_btype == null)
                    LookForDA(sourceDataUnit, sclPathToDAI);

                return _btype;
            }
            private set
            {
                _btype = value;
            }
        }

        public tDOI DOI { get; private set; }
        public tDAI DAI { get; private set; }
        public tDA DA { get; private set; }
        public tBDA BDA { get; private set; }
        public tAnyLN TargetLNode { get; private set; }
        /// <summary>
        /// A handler built from a path without "/DAI" leaves all three null and is never valid.
        /// </summary>
        public bool Valid => DAI != null || DA != null || BDA != null;
        public bool Error { get; private set; }
        public bool IsSCLPath { get; private set; }

        private tDOType targetdoType;
        private string[] dataSclPath;
        private readonly tDataTypeTemplates dataTypeTemplates;
        private tEnumType enumType;
        private ICFDataManager.Models.IED ied;
        private DataUnit sourceDataUnit;
        private string sclPathToDAI;

        public string GetValue(int index = 0)
        {
            string value;
            // The instance value takes priority, then the DA value, then the BDA value.
            if (DAI != null)
                value = DAI.GetValue(index);
            else if (DA != null)
                value = DA.GetValue(index);
            else
                value = BDA.GetValue(index);

            // For enum attributes GetOrdinal may replace value through ref. A warning is raised
            // only when that fails and the text is not itself an ord of the enum; the value is
            // returned either way.
            if (enumType != null && !string.IsNullOrEmpty(value) && !enumType.GetOrdinal(value, ref value) && enumType.EnumVal.SingleOrDefault(enVal => enVal.ord == value) == null)
                CentralConsoleAndErrorManager.ThrowWarning("Invalid value in DAI: " + sclPathToDAI);

            return value;
        }

        /// <summary>
        /// Returns false without changing anything when the value fails the basic-type check;
        /// otherwise it creates the DAI if needed and writes to it.
        /// </summary>
        public bool SetValue(string newValue, int index = 0, bool indexIsSgroup = false)
        {
            // An enum name is converted in place through ref. A failure only warns, and the
            // unconverted text goes on to the type check.
            if (enumType != null && !string.IsNullOrEmpty(newValue) && !enumType.GetValue(newValue, ref newValue))
                CentralConsoleAndErrorManager.ThrowWarning("Invalid value in DAI: " + sclPathToDAI);

            if (!(Btype.TypeChecks(newValue, true)))
            {
                var value = newValue??"";
                var btype = Btype??"";
                CentralConsoleAndErrorManager.ThrowWarning("Invalid value: " + value + " [" + btype + "]");
                return false;
            }

            // Builds the instance chain from dataSclPath, reusing existing DOI, SDI and DAI
            // elements with matching names and appending only missing ones, so repeated calls add
            // no duplicates. TargetLNode must already be set by LookForDA.
            if (DAI == null)
            {
                var doi = TargetLNode.GetDOI(dataSclPath[0]);
                if (doi == null)
                {
                    doi = new tDOI { name = dataSclPath[0] };
                    TargetLNode.DOI = TargetLNode.DOI.AddToArray(doi);
                }
                tDAI dai;
                // Two elements mean the DAI sits directly under the DOI. Otherwise elements 1 to
                // count-2 become nested SDIs and the last element becomes the DAI;
                // ["Pos","origin","orCat"] gives DOI Pos, SDI origin, DAI orCat.
                if (dataSclPath.Count() == 2)
                {
                    dai = doi.GetDAI(dataSclPath[1]);
                    if (dai == null)
                    {
                        dai = new tDAI { name = dataSclPath[1] };
                        doi.Items = doi.Items.AddToArray(dai);
                    }
                }
                else
                {
                    var sdi = doi.GetSDI(dataSclPath[1]);
                    if (sdi == null)
                    {
                        sdi = new tSDI { name = dataSclPath[1] };
                        doi.Items = doi.Items.AddToArray(sdi);
                    }
                    for (int i = 2; i < dataSclPath.Count() - 1; i++)
                    {
                        var parentSdi = sdi;
                        sdi = sdi.GetSDI(dataSclPath[i]);
                        if (sdi == null)
                        {
                            sdi = new tSDI { name = dataSclPath[i] };
                            parentSdi.Items = parentSdi.Items.AddToArray(sdi);
                        }
                    }
                    var name = dataSclPath.Last();
                    dai = sdi.GetDAI(name);
                    if (dai == null)
                    {
                        dai = new tDAI { name = name };
                        sdi.Items = sdi.Items.AddToArray(dai);
                    }
                }

                // Storing the new DAI makes later GetValue calls read the instance instead of the
                // type-side value.
                DAI = dai;
            }

            // The two DAI.SetValue overloads take index and value in opposite order, and
            // indexIsSgroup selects the setting-group form.
            if (indexIsSgroup)
                return DAI.SetValue(index, newValue);
            else
                return DAI.SetValue(newValue, index);
        }

        /// <summary>
        /// Number of values in Sgroup - 1 if no values in DAI
        /// </summary>
        public int GetNumberOfSettingsInSG()
        {
            // Returns the value count of the first of DAI, DA and BDA that has values, 1 when none
            // has any, and 0 after an exception.
            try { 
            if (DAI != null && DAI.Val != null)
                return DAI.Val.Count();
            else if (DA != null && DA.Val != null)
                return DA.Val.Count();
            else if (BDA != null && BDA.Val != null)
                return BDA.Val.Count();

            return 1;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.TechnicalError, CentralConsoleAndErrorManager.ErrorDetails.Detailed, "Error retrieving number of values from DAI. " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Discards all DAI values when their setting-group layout does not match numTables; DAI
        /// must be non-null here.
        /// </summary>
        public void CheckNumberOfSettingsInSG(int numTables)
        {
            if (!ValidateNumberOfSettingsInSG(numTables))
                DAI.Val = null;
        }

        private bool ValidateNumberOfSettingsInSG(int numTables)
        {
            if (DAI.Val == null)
                return true;

            // With no setting-group tables, only a single value carrying sGroup 0 is accepted.
            if (numTables == 0)
            {
                if (DAI.Val.Length == 1)
                    return DAI.Val.All(sgr => sgr.sGroup == 0u);
                return false;
            }

            if (DAI.Val.Length != numTables)
                return false;

            // Otherwise there must be exactly numTables values carrying sGroup 1, 2, ... in order;
            // for 3 tables, sGroups 1,2,3 pass and 1,3,2 fail.
            for (var i = 0; i < DAI.Val.Length; i++)
            {
                if (DAI.Val[i].sGroup != (uint)(i + 1))
                    return false;
            }
            return true;
        }
    }
}
