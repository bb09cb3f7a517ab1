using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// True when the data set already holds an FCDA with the same reference (LD, prefix, LN class and
        /// instance, DO, DA and functional constraint).
        /// </summary>
        public static bool FindFCDA(this tDataSet dataSet, tFCDA fcda)
        {
            return dataSet?.FCDA != null && dataSet.FCDA.Any(f => f.ldInst == fcda.ldInst && (f.prefix ?? "") == (fcda.prefix ?? "")
                && f.lnClass == fcda.lnClass && (f.lnInst ?? "") == (fcda.lnInst ?? "") && f.doName == fcda.doName
                && (f.daName ?? "") == (fcda.daName ?? "") && f.fc == fcda.fc);
        }

        /// <summary>
        /// The DA (or BDA) of doType that the dotted daName leads to, looked up in these templates.
        /// </summary>
        public static tAbstractDataAttribute GetDA(this tDataTypeTemplates dataTypeTemplates, tDOType doType, string daName)
        {
            return doType?.GetDA(dataTypeTemplates, daName);
        }

        /// <summary>
        /// Removes the IED iedName from the SCL with everything that points at it: its connected access points,
        /// the report clients naming it and, with removeExtRefs, the ExtRefs subscribing to it. Its LNodeTypes go
        /// too, unless an IED left still uses them.
        /// </summary>
        public static void RemoveIEDNameReferences(this SCL scl, string iedName, bool removeExtRefs)
        {
            if (scl?.IED == null || string.IsNullOrEmpty(iedName))
                return;

            tIED removed = scl.IED.FirstOrDefault(ied => ied.name == iedName);
            if (removed != null)
            {
                scl.IED = scl.IED.DeleteFromArray(removed);
                if (scl.DataTypeTemplates?.LNodeType != null)
                {
                    var usedTypes = scl.IED.SelectMany(ied => ied.GetAllLDevices()).SelectMany(ld => ld.GetAllLNodes()).Select(ln => ln.lnType).ToList();
                    foreach (string lnType in removed.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).Select(ln => ln.lnType).Distinct().ToList())
                    {
                        if (!usedTypes.Contains(lnType))
                            scl.DataTypeTemplates.RemoveLNodeType(lnType);
                    }
                }
            }

            if (scl.Communication?.SubNetwork != null)
            {
                foreach (tSubNetwork subNetwork in scl.Communication.SubNetwork.ToList())
                {
                    subNetwork.ConnectedAP?.Where(cap => cap.iedName == iedName).ToList().ForEach(cap => subNetwork.RemoveConnectedAP(cap, scl));
                }
            }

            foreach (tAnyLN ln in scl.IED.SelectMany(ied => ied.GetAllLDevices()).SelectMany(ld => ld.GetAllLNodes()).ToList())
            {
                if (ln.ReportControl != null)
                {
                    foreach (tRptEnabled rptEnabled in ln.ReportControl.Select(rc => rc.RptEnabled).Where(rpt => rpt?.ClientLN != null))
                    {
                        rptEnabled.ClientLN = rptEnabled.ClientLN.Where(client => client.iedName != iedName).ToArray();
                    }
                }
                if (removeExtRefs && ln.Inputs?.ExtRef != null)
                {
                    ln.RemoveExtRefs(ln.Inputs.ExtRef.Where(ext => ext.iedName == iedName).ToList(), scl);
                }
            }
        }
    }
}
