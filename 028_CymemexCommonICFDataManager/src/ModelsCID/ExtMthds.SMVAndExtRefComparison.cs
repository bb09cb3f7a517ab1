/*
 * Compares SMV service settings and sampled value control blocks, counting a field only where a
 * setting marks it Fix. It also compares, validates, clears and classifies ExtRef subscription
 * entries. FindQuality and FindQualityCustom build on CompareExtRef, ignoring daName and intAddr,
 * to find the quality ExtRef paired with a data ExtRef. No state is shared; only
 * ClearSubscriptionInfo changes its argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// True as soon as any one of the six settings is Fix; false only when none is.
        /// </summary>
        public static bool ExitsFixSMVSetting(this tSMVSettings smvSetting)
        {
            return (smvSetting.cbName == tServiceSettingsNoDynEnum.Fix ||
            smvSetting.datSet == tServiceSettingsEnum.Fix ||
            smvSetting.smpRate == tServiceSettingsEnum.Fix ||
            smvSetting.nofASDU == tServiceSettingsNoDynEnum.Fix ||
            smvSetting.svID == tServiceSettingsEnum.Fix ||
            smvSetting.optFields == tServiceSettingsEnum.Fix);
        }

        public static bool CompareSMVSettings(this tSMVSettings smvSetting, tSMVSettings smvSetting2)
        {
            // Each *_Fix flag is true when neither object marks the field Fix, which makes the
            // field pass without comparison. A field must be equal only when at least one side
            // marks it Fix. For example, datSet Fix on the first and a different value on the
            // second gives datSet_Fix false, and the unequal values make the result false.
            bool cbName_Fix = smvSetting.cbName != tServiceSettingsNoDynEnum.Fix && smvSetting2.cbName != tServiceSettingsNoDynEnum.Fix;
            bool datSet_Fix = smvSetting.datSet != tServiceSettingsEnum.Fix && smvSetting2.datSet != tServiceSettingsEnum.Fix;
            bool smpRate_Fix = smvSetting.smpRate != tServiceSettingsEnum.Fix && smvSetting2.smpRate != tServiceSettingsEnum.Fix;
            bool nofASDU_Fix = smvSetting.nofASDU != tServiceSettingsNoDynEnum.Fix && smvSetting2.nofASDU != tServiceSettingsNoDynEnum.Fix;
            bool svID_Fix = smvSetting.svID != tServiceSettingsEnum.Fix && smvSetting2.svID != tServiceSettingsEnum.Fix;
            bool optFields_Fix = smvSetting.optFields != tServiceSettingsEnum.Fix && smvSetting2.optFields != tServiceSettingsEnum.Fix;



            return ((datSet_Fix || smvSetting.datSet == smvSetting2.datSet) &&
            (cbName_Fix || smvSetting.cbName == smvSetting2.cbName) &&
            (smpRate_Fix || smvSetting.smpRate == smvSetting2.smpRate) &&
            (nofASDU_Fix || smvSetting.nofASDU == smvSetting2.nofASDU) &&
            (svID_Fix || smvSetting.svID == smvSetting2.svID) &&
            (optFields_Fix || smvSetting.optFields == smvSetting2.optFields));
        }

        public static bool CompareSampledValueControl(this tSampledValueControl smv, tSampledValueControl smv2, tSMVSettings smvSetting)
        {
            // These flags come from the single smvSetting, so a control block field is compared
            // only where that setting marks it Fix.
            bool cbName_Fix = smvSetting.cbName != tServiceSettingsNoDynEnum.Fix;
            bool datSet_Fix = smvSetting.datSet != tServiceSettingsEnum.Fix;
            bool smpRate_Fix = smvSetting.smpRate != tServiceSettingsEnum.Fix;
            bool nofASDU_Fix = smvSetting.nofASDU != tServiceSettingsNoDynEnum.Fix;
            bool svID_Fix = smvSetting.svID != tServiceSettingsEnum.Fix;
            bool optFields_Fix = smvSetting.optFields != tServiceSettingsEnum.Fix;


            // When optFields is Fix, the SmvOpts of both controls are read and every option,
            // including sampleSynchronizedSpecified, must match.
            return ((datSet_Fix || smv.datSet == smv2.datSet) &&
            (cbName_Fix || smv.name == smv2.name) &&
            (smpRate_Fix || smv.smpRate == smv2.smpRate) &&
            (nofASDU_Fix || smv.nofASDU == smv2.nofASDU) &&
            (svID_Fix || smv.smvID == smv2.smvID) &&
            (optFields_Fix || (
            (smv.SmvOpts.dataRef == smv2.SmvOpts.dataRef &&
              smv.SmvOpts.dataSet == smv2.SmvOpts.dataSet &&
              smv.SmvOpts.refreshTime == smv2.SmvOpts.refreshTime &&
              smv.SmvOpts.sampleRate == smv2.SmvOpts.sampleRate &&
              smv.SmvOpts.sampleSynchronized == smv2.SmvOpts.sampleSynchronized &&
              smv.SmvOpts.sampleSynchronizedSpecified == smv2.SmvOpts.sampleSynchronizedSpecified &&
              smv.SmvOpts.security == smv2.SmvOpts.security &&
              smv.SmvOpts.synchSourceId == smv2.SmvOpts.synchSourceId &&
              smv.SmvOpts.timestamp == smv2.SmvOpts.timestamp)
              )
             )
            );
        }

        /// <summary>
        /// Identity fields must all match. daName and then intAddr are compared only when their
        /// ignore flag is false, so the quality lookups pass true for both. serviceType is not
        /// compared.
        /// </summary>
        public static bool CompareExtRef(this tExtRef extRef, tExtRef extRef2, bool ignoreDA = false, bool ignoreintAddr = false)
        {

            if (extRef.iedName == extRef2.iedName &&
                extRef.ldInst == extRef2.ldInst &&
                extRef.lnClass == extRef2.lnClass &&
                extRef.lnInst == extRef2.lnInst &&
                extRef.prefix == extRef2.prefix &&
                extRef.srcLDInst == extRef2.srcLDInst &&
                extRef.srcCBName == extRef2.srcCBName &&
                extRef.doName == extRef2.doName)
            {
                if (ignoreDA || extRef.daName == extRef2.daName)
                {
                    if (ignoreintAddr || extRef.intAddr == extRef2.intAddr)
                    {
                        return true;

                    }
                }
            }

            return false;
        }

        /// <summary>
        /// intAddr and serviceType are kept. An entry with an intAddr therefore satisfies
        /// IsLateBinding after clearing.
        /// </summary>
        public static void ClearSubscriptionInfo(this tExtRef extRef)
        {
            extRef.iedName = null;
            extRef.ldInst = null;
            extRef.lnClass = null;
            extRef.lnInst = null;
            extRef.prefix = null;
            extRef.srcLDInst = null;
            extRef.srcCBName = null;
            extRef.doName = null;
            extRef.daName = null;
        }

        public static bool InvalidExtRef(this tExtRef extRef)
        {
            // prefix and lnInst may be empty. Any of the other seven fields being null or empty
            // makes the entry invalid.
            return string.IsNullOrEmpty(extRef.iedName) ||
                    string.IsNullOrEmpty(extRef.ldInst) ||
                    string.IsNullOrEmpty(extRef.lnClass) ||
                    string.IsNullOrEmpty(extRef.srcLDInst) ||
                    string.IsNullOrEmpty(extRef.srcCBName) ||
                    string.IsNullOrEmpty(extRef.doName) ||
                    string.IsNullOrEmpty(extRef.daName);
        }

        public static bool IsLateBinding(this tExtRef extRef)
        {
            // Requires both iedName and ldInst empty and an intAddr present.
            return string.IsNullOrEmpty(extRef.iedName) && 
                    string.IsNullOrEmpty(extRef.ldInst) && 
                    !string.IsNullOrEmpty(extRef.intAddr);
        }

        public static bool IsQ(this tExtRef extRef)
        {
            // intAddr ending in ';' is treated as a quality marker, matching the form FindQuality
            // builds.
            return extRef.daName == "q" ||
                (extRef.intAddr != null && extRef.intAddr.EndsWith(";"));
        }

        public static tExtRef FindQuality(this tExtRef extRef, IEnumerable<tExtRef> extRefs)
        {
            string intaddrQ = string.Empty;
            tExtRef qualityExtRef = null;

            if (!string.IsNullOrEmpty(extRef.intAddr))
            {

                // Each id from GetResourceIntIds is appended with a trailing ';'. Ids "A" and "B"
                // give "A;B;".
                foreach (var intaddr in extRef.GetResourceIntIds())
                {
                    intaddrQ += intaddr + ";";
                }

                // SingleOrDefault throws if two candidates carry the same built intAddr. Returns
                // null if none does.
                qualityExtRef = extRefs.Where(extr => extRef.CompareExtRef(extr, true, true)).SingleOrDefault(ext => ext.intAddr == intaddrQ);


            }
            else
            {
                // Without intAddr, the quality partner is the entry named "q" whose intAddr is
                // empty or just ";".
                qualityExtRef = extRefs.SingleOrDefault(extr => extRef.CompareExtRef(extr, true, true) && extr.daName == "q" && (string.IsNullOrEmpty(extr.intAddr) || extr.intAddr == ";"));
            }

            return qualityExtRef;
        }
        public static tExtRef FindQualityCustom(this tExtRef extRef, IEnumerable<tExtRef> extRefs)
        {
            string intaddrQ = string.Empty;
            tExtRef qualityExtRef = null;
            
            if (!string.IsNullOrEmpty(extRef.intAddr))
            {               
                
                // Replaces everything after the last '$' with 'q'. "X$Y$mag" gives "X$Y$q". With
                // no '$', LastIndexOf returns -1, so the result is just "q".
                int lastSeparatorIndex = extRef.intAddr.LastIndexOf('$');
                intaddrQ = extRef.intAddr.Substring(0, lastSeparatorIndex + 1) + 'q';
                qualityExtRef = extRefs.Where(extr => extRef.CompareExtRef(extr, true, true) && extr.daName == "q").SingleOrDefault(ext => ext.intAddr == intaddrQ);
            }
            // Falls back to any "q" entry with the same identity, whatever its intAddr. This
            // covers entries without intAddr and failed exact matches.
            if (qualityExtRef == null)
            {
                qualityExtRef = extRefs.SingleOrDefault(extr => extRef.CompareExtRef(extr, true, true) && extr.daName == "q");
            }

            return qualityExtRef;
        }
    }
}
